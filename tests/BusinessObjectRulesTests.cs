/*
 * Unit tests that pin down rules of the business objects without a server: how access rights imply
 * one another and resolve per user, how attribute containers, copies and form configs behave, how
 * coordinates, dates and time-keyed lists compare and parse, and what query text filters, limits
 * and ordering produce. Each test builds its objects directly and asserts on their properties.
 */
using System;
using System.Collections.Generic;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.BusinessObjects.Import;
using Xunit;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace SmartDispo.Tests
{
    public class BusinessObjectRulesTests
    {
        /// <summary>
        /// Wraps a new user holding the given resource entries in UserRights, keeping the order
        /// they are passed in, which the first-entry test relies on.
        /// </summary>
        static UserRights RightsWith(params ResourceRights[] rights)
        {
            var user = new User();
            user.ResourceRights.AddRange(rights);
            return new UserRights(user);
        }

        [Fact]
        public void ResourceRightsImplyTheLowerRights()
        {
            // Setting only delete is expected to switch on every lower right as well, giving 0xF;
            // clearing write then leaves just the read bit.
            var asset = new ResourceRights((int)ResourceTypes.rtAsset, 0) { DeleteAccess = true };
            Assert.Equal(0xFu, asset.Access);
            asset.WriteAccess = false;
            Assert.Equal((uint)UserRightTypes.urtRead, asset.Access);

            // Taking create away leaves the rights that do not rest on it.
            var documents = new ResourceRights((int)ResourceTypes.rtAsset, 0) { DeleteAccess = true, CanAccessConfidentialAttributes = true };
            // Clearing create drops delete but keeps write and confidential access.
            documents.CreateAccess = false;
            Assert.True(documents.CanAccessConfidentialAttributes && documents.WriteAccess);
            Assert.False(documents.DeleteAccess);

            // On tracker timestamps delete implies create and read, but not write.
            var stamps = new ResourceRights((int)ResourceTypes.rtTrackerTimestamp, 0) { DeleteAccess = true };
            Assert.True(stamps.CreateAccess && stamps.ReadAccess);
            Assert.False(stamps.WriteAccess);
        }

        [Fact]
        public void UserRightsFollowTheFirstEntryOfAResource()
        {
            // Two entries for the asset resource: the first grants create, the second delete, and
            // the test expects the first to win, so write is allowed (implied by create) but
            // delete is not.
            var rights = RightsWith(new ResourceRights((int)ResourceTypes.rtAsset, (uint)UserRightTypes.urtCreate),
                                    new ResourceRights((int)ResourceTypes.rtAsset, (uint)UserRightTypes.urtDelete));
            Assert.True(rights.CanWriteAsset);
            Assert.False(rights.CanDeleteAsset);
            // With no location entry at all, location reads are refused; an admin needs no entry
            // for asset delete.
            Assert.False(rights.CanReadLocation(1));
            Assert.True(new UserRights(new User { IsAdmin = true }).CanDeleteAsset);
        }

        [Fact]
        public void LocationRightsNeedNoEntryButAnEntryDecides()
        {
            // With a location resource entry of 0x3 and no per-location entry, both read and write
            // on location 5 are expected to pass.
            var rights = RightsWith(new ResourceRights((int)ResourceTypes.rtLocation, 0x3));
            Assert.True(rights.CanWriteLocation(5));
            Assert.True(rights.CanReadLocation(5));
            // A per-location entry for location 5 then overrides the resource entry: read stays,
            // write goes.
            rights.CurrentUser.LocationRights.Add(new LocationRights { LocationID = 5, Access = 0x1 });
            Assert.True(rights.CanReadLocation(5));
            Assert.False(rights.CanWriteLocation(5));
        }

        [Fact]
        public void AClearedContainerTakesItsValuesOffTheEntity()
        {
            // A service form that switches its form clears the anonymous values this way.
            var asset = new Asset { Attributes = new List<Attribute>() };
            // The container is expected to write its values through to the asset's attribute list.
            var container = new AttributeContainer(asset, new AttributeType { AttributeTypeID = 3 });
            var value = new Attribute { TextAttribute = "x" };
            container.Attributes.Add(value);
            Assert.Contains(value, asset.Attributes);
            container.Attributes.Clear();
            // Editing the value after Clear checks that a detached value is not put back on the
            // asset.
            value.TextAttribute = "y";
            Assert.DoesNotContain(value, asset.Attributes);
        }

        [Fact]
        public void AUserCopyHasItsOwnGroups()
        {
            var user = new User { UserGroups = new List<long> { 1 } };
            // The copy constructor must give the copy its own group list; adding 2 to it leaves
            // the original at { 1 }.
            var copy = new User(user);
            copy.UserGroups.Add(2);
            Assert.Equal(new List<long> { 1 }, user.UserGroups);
        }

        [Fact]
        public void AFormSavedWithoutReadingItsConfigKeepsIt()
        {
            // The forms page saves the form it shows this way (FormsPage).
            var form = new Form { Config = "<Form_Config />" };
            form.SaveConfigs();
            Assert.Equal("<Form_Config />", form.Config);
        }

        [Fact]
        public void AConditionModeKeepsTheAttributesItsTypeAndSourceNeed()
        {
            // For an attribute condition on user input, Value mode keeps the current attribute
            // type and drops the base one; for a now condition on an attribute, Date mode keeps
            // the base.
            var onAttribute = new ServiceType_Condition { ConditionType = ConditionTypes.ctAttribute, SourceType = ConditionSourceType.csUserInput, CurrentAttributeTypeID = 5, BaseAttributeTypeID = 7 };
            onAttribute.Mode = ServiceTypeConditionModes.Value;
            Assert.Equal(5, onAttribute.CurrentAttributeTypeID);
            Assert.Null(onAttribute.BaseAttributeTypeID);

            var now = new ServiceType_Condition { ConditionType = ConditionTypes.ctNow, SourceType = ConditionSourceType.csAttribute, BaseAttributeTypeID = 7 };
            now.Mode = ServiceTypeConditionModes.Date;
            Assert.Equal(7, now.BaseAttributeTypeID);
        }

        [Fact]
        public void RightsListsLeaveOutTheEmptyResource()
        {
            var group = new UserGroup();
            // Default rights are expected to cover the resource types except rtNone, each with
            // access 7.
            group.InitDefaultRights();
            Assert.DoesNotContain(group.ResourceRights, r => r.ResourceType == ResourceTypes.rtNone);
            Assert.All(group.ResourceRights, r => Assert.Equal(7u, r.Access));
        }

        [Fact]
        public void CoordinateParsesTypedTextAndRefusesOther()
        {
            var location = new Location();
            // Typed text uses commas as decimal marks and a semicolon between the two values; read
            // back, it comes out with points and six decimals.
            location.DisplayCoords = "48,137; 11,575";
            Assert.Equal(48.137, location.Latitude, 6);
            Assert.Equal(11.575, location.Longitude, 6);
            Assert.Equal("48.137000, 11.575000", location.DisplayCoords);
            Assert.True(location.Coordinate.Valid);

            // Text the parser refuses raises FormatException; an asset never positioned has an
            // invalid coordinate.
            Assert.Throws<FormatException>(() => location.DisplayCoords = "95 11");
            Assert.False(new Asset().LastPosition.Valid);
        }

        [Fact]
        public void DatesCompareToTheSecond()
        {
            var t = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            // Values 400 ms apart count as equal, one second apart do not, and a different
            // attribute type is never equal.
            var a = new Attribute { AttributeTypeID = 1, DateTimeAttribute = t };
            Assert.True(a.CompareValue(new Attribute { AttributeTypeID = 1, DateTimeAttribute = t.AddMilliseconds(400) }));
            Assert.False(a.CompareValue(new Attribute { AttributeTypeID = 1, DateTimeAttribute = t.AddSeconds(1) }));
            Assert.False(a.CompareValue(new Attribute { AttributeTypeID = 2, DateTimeAttribute = t }));
        }

        [Fact]
        public void ListTypesAreTheListDataTypes()
        {
            Assert.True(new AttributeType { DataType = AttributeDataTypes.adtDoubleList }.IsListType);
            Assert.True(new AttributeType { DataType = AttributeDataTypes.adtEntityList }.IsListType);
            Assert.False(new AttributeType { DataType = AttributeDataTypes.adtEntity }.IsListType);
        }

        [Fact]
        public void TimeKeyListKeepsTheFirstEntryInTimeOrder()
        {
            // The second Add at time t is ignored, so "c" is dropped; values come out in time
            // order, not insertion order.
            var list = new TimeKeyList<string>();
            var t = new DateTime(2026, 1, 2);
            list.Add(t, "b");
            list.Add(t.AddDays(-1), "a");
            list.Add(t, "c");
            Assert.Equal(new[] { "a", "b" }, list.Values);
            // The indexer replaces the value at an existing time, which ElementAt(1) then shows in
            // second place.
            list[t] = "c";
            Assert.Equal("c", list.ElementAt(1));
        }

        [Fact]
        public void FiltersLimitsAndOrderGiveTheirQueryText()
        {
            // Parameters are numbered in the order they appear, @value1 then @value2; IS NULL
            // takes none.
            var filter = SelectFilter.CreateAND(
                SelectFilter.CreateIsEqual("Name", new SelectFilterValue("x")),
                SelectFilter.CreateOR(SelectFilter.CreateIsNull("LocationID"), SelectFilter.CreateLike("Serial", "7%")));
            Assert.Equal("(Name = @value1 AND (LocationID IS NULL OR Serial like @value2))", filter.ToString());
            // The limit gives offset then count; CheckedColumn strips the space from "Last Name".
            Assert.Equal(" LIMIT 20,10", new SelectLimit(20, 10).SQL);
            Assert.Equal("LastName", new OrderByItem { Column = "Last Name" }.CheckedColumn());
        }

        [Fact]
        public void ImportItemsOfferTheColumnsOfTheirEntity()
        {
            // Field names come from the entity type, and CreateEntity maps etConfiguration to a
            // Configuration.
            var item = new ImportConfigItem { EntityType = EntityTypes.etConfiguration };
            Assert.Contains("Value", item.FieldNames);
            Assert.IsType<Configuration>(EntityBase.CreateEntity(EntityTypes.etConfiguration));
        }
    }
}
