/*
 * Records one undoable change to a business entity: the kind of action, the entity's state before
 * and after, and the moment the record was made. The constructor fills all four values, but each
 * stays writable through its property.
 */
using System;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace DispoShared
{
	public class DispoUndoItem
	{
    public enum ActionEnum
    {
      Create,
      Update,
      Delete
    }

    public EntityBase OldState
    {
      get { return _OldState; }
      set { _OldState = value; }
    }

    public EntityBase NewState
    {
      get { return _NewState; }
      set { _NewState = value; }
    }

    public ActionEnum Action
    {
      get { return _Action; }
      set { _Action = value; }
    }

    public DateTime Timestamp
    {
      get { return _Timestamp; }
      set { _Timestamp = value; }
    }

    public DispoUndoItem(ActionEnum action, EntityBase oldState, EntityBase newState)
    {
      _Action = action;
      _OldState = oldState;
      _NewState = newState;
      // Local clock time, not UTC, taken when the item is built; assigning Timestamp afterwards
      // replaces it.
      _Timestamp = DateTime.Now;
    }

    private EntityBase _OldState;
    private EntityBase _NewState;
    private ActionEnum _Action;
    private DateTime _Timestamp;
	}
}
