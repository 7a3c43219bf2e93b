namespace ElneRel.SmartDispo.BusinessObjects.Import
{
    public enum ImportPaginationMode
    {
        /// <summary>
        /// Chooses how rows are fetched in pages from a database source; None reads all rows at
        /// once.
        /// </summary>
        None,       //Keine Paginierung
        LIMIT,      //Normal mit LIMIT (&OFFSET)
        SQLPagination,  //Nutzt OFFSET n ROWS FETCH NEXT m ROWS ONLY   
    }

    public enum ImportSourceType
    {
        CSV,                 //Import aus CSV
        SQLServer,           //Import aus SQL-Server
        MySQL,               //Import aus MySQL
        ODBC,                 //Import aus ODBC
        MTSSMART                //Import aus Smart-Server
    }

}
