// The client's files import both ElneRel.SmartDispo.BusinessObjects and ElneRel.SmartDispo.DBLogic and call
// Common.SearchCompare unqualified; the alias names the data layer's Common for all of them.
global using Common = ElneRel.SmartDispo.DBLogic.Common;
