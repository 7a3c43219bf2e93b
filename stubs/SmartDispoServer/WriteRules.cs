// Stand-in for the SmartDispo server: what the real server does to a row it stores, beyond
// keeping it: IDs for the rows inside it, numbers from the configured schemes, and the plans that
// may overlap.
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        #region Child rows

        /// <summary>
        /// The last ID given per child table, kept in childids.xml of the data folder.
        /// </summary>
        Dictionary<string, long> _childIDs;

        /// <summary>
        /// The rows the client sends inside a stored entity (a service type's conditions and forms,
        /// a service task's conditions, a group's rights, attributes, form pages and their fields
        /// ...: lists of rows that have a primary key of their own and are no entities) get IDs of
        /// their own and their parent's ID, as rows of their tables would. In a new entity every
        /// such row is new; in a changed one those that come without an ID.
        /// </summary>
        void StoreChildRows(EntityBase stored, bool update)
        {
            _childIDs = _childIDs ?? _store.Load<Dictionary<string, long>>("childids");
            if (!NumberChildRows(stored, stored.PrimaryKey, stored.EntityID, !update))
                return;
            _store.Save("childids", _childIDs);
            _store.Save(stored.TableName, _store.Rows(stored.InheritEntityType).ToList());
        }

        /// <summary>
        /// Numbers the rows of the parent's lists, and the rows of their lists in turn; true when
        /// it changed any.
        /// </summary>
        bool NumberChildRows(object parent, string parentKey, long parentID, bool fresh)
        {
            bool changed = false;
            foreach (PropertyInfo property in parent.GetType().GetProperties().Where(p => p.IsDefined(typeof(DataMemberAttribute), true) && p.GetIndexParameters().Length == 0))
            {
                if (!(property.GetValue(parent) is IEnumerable rows) || property.PropertyType == typeof(string))
                    continue;
                foreach (object row in rows)
                {
                    Type type = row?.GetType();
                    string key = type?.GetField("PrimaryKey", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string;
                    PropertyInfo keyProperty = key == null || row is EntityBase ? null : type.GetProperty(key);
                    if (keyProperty == null || keyProperty.PropertyType != typeof(long))
                        break;
                    bool isNew = fresh || (long)keyProperty.GetValue(row) <= 0;
                    if (isNew)
                    {
                        string table = (string)type.GetField("TableName", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                        long last;
                        _childIDs.TryGetValue(table, out last);
                        keyProperty.SetValue(row, _childIDs[table] = last + 1);
                    }
                    PropertyInfo parentKeyProperty = type.GetProperty(parentKey);
                    if (parentKeyProperty != null && parentKeyProperty.PropertyType == typeof(long) && (long)parentKeyProperty.GetValue(row) != parentID)
                    {
                        parentKeyProperty.SetValue(row, parentID);
                        changed = true;
                    }
                    changed |= isNew | NumberChildRows(row, key, (long)keyProperty.GetValue(row), isNew);
                }
            }
            return changed;
        }

        #endregion

        #region Numbers

        /// <summary>
        /// Per numbered entity type: the configuration that holds its scheme and the field the
        /// number goes to.
        /// </summary>
        static readonly Dictionary<EntityTypes, Tuple<string, string>> NumberSchemes = new Dictionary<EntityTypes, Tuple<string, string>>
        {
            [EntityTypes.etOrder] = Tuple.Create(ConfigurationNames.OrderNumberScheme, "Name"),
            [EntityTypes.etDelivery] = Tuple.Create(ConfigurationNames.DeliveryNumberScheme, "Name"),
            [EntityTypes.etServiceTask] = Tuple.Create(ConfigurationNames.ServiceTicketScheme, "Ticketnumber")
        };

        /// <summary>
        /// The placeholders that the client's scheme checks accept (OrderNumberGenerator,
        /// DNoteNumberGenerator, ServiceTicketNumberGenerator), and any other character as itself.
        /// </summary>
        static readonly Regex SchemePart = new Regex(@"%(?<date>YY?|yy?|MM?|mm?|DD?|dd?)%|%L(?<run>\d+)%|%Z(?<random>\d+)%|%\?(?<delivery>[^:]*):(?<picking>[^%]*)%|%%|[\s\S]");

        static readonly Dictionary<string, string> DateFormats = new Dictionary<string, string>
        {
            ["Y"] = "yyyy", ["YY"] = "yy", ["M"] = "%M", ["MM"] = "MM", ["D"] = "%d", ["DD"] = "dd"
        };

        static readonly Random Digits = new Random();

        /// <summary>
        /// The scheme with its placeholders filled in: %Y% and %YY% the year of today in four and
        /// two digits, %M%/%MM% and %D%/%DD% month and day without and with a leading zero (the
        /// same in small letters), %L&lt;n&gt;% the running number with at least n digits, %Z&lt;n&gt;%
        /// n random digits, %?a:b% a for a delivery note and b for a picking list, %% a percent
        /// sign.
        /// </summary>
        static string FillScheme(string scheme, EntityBase e, Func<string, string> text, Func<int, string> run, Func<int, string> random)
        {
            var number = new StringBuilder();
            foreach (Match m in SchemePart.Matches(scheme))
            {
                if (m.Groups["date"].Success)
                    number.Append(text(DateTime.Now.ToString(DateFormats[m.Groups["date"].Value.ToUpperInvariant()], CultureInfo.InvariantCulture)));
                else if (m.Groups["run"].Success)
                    number.Append(run(int.Parse(m.Groups["run"].Value)));
                else if (m.Groups["random"].Success)
                    number.Append(random(int.Parse(m.Groups["random"].Value)));
                else if (m.Groups["delivery"].Success)
                    number.Append(text((e as Delivery)?.DeliveryType == DeliveryType.dtPicking ? m.Groups["picking"].Value : m.Groups["delivery"].Value));
                else
                    number.Append(text(m.Value == "%%" ? "%" : m.Value));
            }
            return number.ToString();
        }

        /// <summary>
        /// An order (no template), delivery note or service task that comes without a number gets
        /// the next one of its configured scheme: the running number follows the highest one of
        /// the stored numbers that the scheme gives today, and random digits are drawn again while
        /// the number is taken. Without a scheme it stays without.
        /// </summary>
        void GiveNumber(EntityBase e)
        {
            Tuple<string, string> scheme;
            if (!NumberSchemes.TryGetValue(e.InheritEntityType, out scheme) || !string.IsNullOrEmpty(Prop(e, scheme.Item2) as string) || (e as Order)?.IsTemplate == true)
                return;
            string pattern = GlobalConfiguration(scheme.Item1);
            if (string.IsNullOrEmpty(pattern))
                return;
            var taken = _store.Rows(e.InheritEntityType).Select(r => Prop(r, scheme.Item2) as string ?? "").ToList();
            var stored = new Regex("^" + FillScheme(pattern, e, Regex.Escape, n => @"(\d+)", n => @"\d{" + n + "}") + "$");
            long next = 1 + taken.Select(t => stored.Match(t)).Where(m => m.Success && m.Groups.Count > 1).Select(m => long.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max();
            string number;
            int tries = 0;
            do
                number = FillScheme(pattern, e, t => t, n => next.ToString(CultureInfo.InvariantCulture).PadLeft(n, '0'),
                    n => new string(Enumerable.Range(0, n).Select(i => (char)('0' + Digits.Next(10))).ToArray()));
            while (taken.Contains(number) && ++tries < 100);
            e.SetFieldValue(scheme.Item2, number);
        }

        #endregion

        #region Parallel plans

        /// <summary>
        /// The location plans of an employee or a crew with MultipleLocations may overlap: the
        /// rule's group names its owner (EmployeeID, CrewID).
        /// </summary>
        bool MayOverlap(EntityBase e, string group)
        {
            EntityTypes? owner = group == null ? null : _store.TypeByName(group.Substring(0, group.Length - 2));
            return owner != null && Prop(e, group) is long id && _store.Find(owner.Value, id) is EntityBase o && Equals(Prop(o, "MultipleLocations"), true);
        }

        #endregion
    }
}
