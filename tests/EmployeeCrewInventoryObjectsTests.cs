/*
 * Checks business objects on their own, with no server: the entity factory, user rights, employee
 * names, absence change events, shift copies and the stored text of settings.
 */
using System;
using System.ComponentModel;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.BusinessObjects.Config;
using Xunit;

namespace SmartDispo.Tests
{
    public class EmployeeCrewInventoryObjectsTests
    {
        [Fact]
        public void EntityKindsFromOrganizationalUnitToInventoryItemAreCreatedAsTheirOwnType()
        {
            // Covers every enum value from etOrganizationalUnit to etInventoryItem in numeric
            // order; each must come back from CreateEntity as its own InheritEntityType.
            for (var t = EntityTypes.etOrganizationalUnit; t <= EntityTypes.etInventoryItem; t++)
                Assert.Equal(t, EntityBase.CreateEntity(t).InheritEntityType);
        }

        [Fact]
        public void EmployeeCrewAndServiceTaskRightsFollowTheRules()
        {
            var user = new User();
            // Create on employees gives write but not delete; with nothing granted for crews, crew
            // writing is refused, and start/stop on service tasks is enough to close one.
            user.ResourceRights.Add(new ResourceRights((int)ResourceTypes.rtEmployee, (uint)UserRightTypes.urtCreate));
            user.ResourceRights.Add(new ResourceRights((int)ResourceTypes.rtServiceTask, (uint)UserRightTypes.urtStartStopService));
            var rights = new UserRights(user);
            Assert.True(rights.CanWriteEmployee);
            Assert.False(rights.CanDeleteEmployee);
            Assert.False(rights.CanWriteCrew);
            Assert.True(rights.CanCloseServiceTask);
            Assert.Equal("Inventur", Common.ResourceTypeStrings[(int)ResourceTypes.rtInventory]);
        }

        [Fact]
        public void EmployeeNamesLeaveOutMissingParts()
        {
            var e = new Employee { FirstName = "Anna", LastName = "Berg" };
            Assert.Equal("Anna Berg", e.FullName);
            Assert.Equal("Berg, Anna", e.FullNameReverse);
            // With no first name, the reversed form has neither comma nor trailing space.
            Assert.Equal("Berg", new Employee { LastName = "Berg" }.FullNameReverse);
        }

        [Fact]
        public void AbsenceAnnouncesTheStartBeforeItChanges()
        {
            var span = new EmployeeAbsenceTimespan { Start = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc) };
            DateTime? before = null;
            // The event fires while Start still holds the old value; DateTime equality ignores
            // Kind, so the UTC start matches the plain date in the assert.
            span.PropertyChanging += (s, e) => { if (e.PropertyName == "StartLocal") before = span.Start; };
            span.StartLocal = span.StartLocal.AddDays(1);
            Assert.Equal(new DateTime(2026, 3, 1), before);
            Assert.Equal(new DateTime(2026, 3, 2), span.Start);
        }

        [Fact]
        public void ShiftCopiesKeepTheirOwnWeek()
        {
            var shift = new WorkTimeShift();
            shift.Spans.Add(new WorkTimeShift_Span { DayOfWeek = 1, StartTimeSpan = TimeSpan.FromHours(8), EndTimeSpan = TimeSpan.FromHours(17) });
            shift.Spans.Add(new WorkTimeShift_Span { DayOfWeek = 0 });
            // DayOfWeek 1 is Monday in System.DayOfWeek. The copy gets spans of its own, so
            // shortening the copy's first span leaves the original's 17 hours; Tuesday has no span
            // at all.
            var copy = new WorkTimeShift(shift);
            copy.Spans[0].EndTimeSpan = TimeSpan.FromHours(12);
            Assert.Equal(TimeSpan.FromHours(17), Assert.Single(shift.GetDaySpans(DayOfWeek.Monday)).EndTimeSpan);
            Assert.Empty(shift.GetDaySpans(DayOfWeek.Tuesday));
        }

        [Fact]
        public void SettingsSurviveTheirStoredText()
        {
            // Text that is not XML gives the default settings, with a default length of 60, rather
            // than an exception.
            var config = DispoConfig.LoadConfig("not xml");
            Assert.Equal(60, config.DefaultLength);
            config.DefaultLength = 90;
            config.LocationViewConfig.Pinned = "12,40";
            var loaded = DispoConfig.LoadConfig(config.SaveConfig());
            Assert.Equal(90, loaded.DefaultLength);
            Assert.Equal("12,40", loaded.LocationViewConfig.Pinned);

            // A form field setting is rebuilt from its saved text by the constructor.
            var field = new FormField_Config(null, null) { InitValuePath = "Asset.Location" };
            Assert.Equal("Asset.Location", new FormField_Config(field.SaveConfig(), null).InitValuePath);
        }
    }
}
