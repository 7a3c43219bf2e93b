/*
 * Carries one row of the backgroundqueue table: a user ID, an action, a target entity ID and type,
 * and three free string parameters. Unlike the EntityBase classes, it is a plain data contract
 * with no base class, no change notification and no equality override, so two instances are equal
 * only by reference. The static TableName, Columns and PrimaryKey describe the table, and the
 * column names match the property names.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]    
    public class BackgroundQueue
    {
        public static string TableName = "backgroundqueue";
        /// <summary>
        /// The column names match the property names one to one. A new property needs its column
        /// added here to stay in step with the table.
        /// </summary>
        public static List<string> Columns = new List<string>()
        {
            "BackgroundQueueID",
            "UserID",
            "Action",
            "EntityID",
            "EntityType",
            "Param1",
            "Param2",
            "Param3"
        };

        public static string PrimaryKey = "BackgroundQueueID";
        private long _BackgroundQueueID;
        private long _userID;
        private BackgroundQueueActions _Action;
        private long _EntityID;
        private EntityTypes _EntityType;
        private string _Param1;
        private string _Param2;
        private string _Param3;

        /// <summary>
        /// Leaves both IDs at 0, the action and entity type at their zero enum values, and all
        /// three parameters null.
        /// </summary>
        public BackgroundQueue()
        {
        }

        /// <summary>
        /// Copies every field one by one, so a field added to the class must be added here too. The
        /// parameters are immutable strings, so the copy shares nothing that can change.
        /// </summary>
        public BackgroundQueue(BackgroundQueue q)
        {
            this._BackgroundQueueID = q._BackgroundQueueID;
            this._userID = q._userID;
            this._Action = q._Action;
            this._EntityID = q._EntityID;
            this._EntityType = q._EntityType;
            this._Param1 = q._Param1;
            this._Param2 = q._Param2;
            this._Param3 = q._Param3;
        }

        #region Properties
        /// <summary>
        /// The setters only store the value, so bound views receive no change notification.
        /// </summary>
        [DataMember]
        public long BackgroundQueueID
        {
            get
            {
                return this._BackgroundQueueID;
            }

            set
            {
                this._BackgroundQueueID = value;
            }
        }

        [DataMember]
        public long UserID
        {
            get
            {
                return this._userID;
            }

            set
            {
                this._userID = value;
            }
        }

        [DataMember]
        public BackgroundQueueActions Action
        {
            get
            {
                return this._Action;
            }

            set
            {
                this._Action = value;
            }
        }

        [DataMember]
        public long EntityID
        {
            get
            {
                return this._EntityID;
            }

            set
            {
                this._EntityID = value;
            }
        }

        [DataMember]
        public EntityTypes EntityType
        {
            get
            {
                return this._EntityType;
            }

            set
            {
                this._EntityType = value;
            }
        }

        [DataMember]
        public string Param1
        {
            get
            {
                return this._Param1;
            }

            set
            {
                this._Param1 = value;
            }
        }

        [DataMember]
        public string Param2
        {
            get
            {
                return this._Param2;
            }

            set
            {
                this._Param2 = value;
            }
        }

        [DataMember]
        public string Param3
        {
            get
            {
                return this._Param3;
            }

            set
            {
                this._Param3 = value;
            }
        }
        #endregion
    }
}
