using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataNetBase.Devices;
using DataNetBase.Production;
using DataNetBase.Settings;
using Xunit;

namespace DataNetBase.Tests
{
    [Collection("Suite")]
    public class SettingsTests
    {
        [Fact]
        public void BaseSettingsAreSavedEncryptedAndLoadedBack()
        {
            SettingsFile settings = SettingsFile.BaseSettings;
            bool existed = File.Exists(SettingsFile.BaseSettingsFileName), backup = File.Exists(SettingsFile.BaseSettingsFileName_backup);
            ContactInformation contact = new ContactInformation { Name = "Saved Contact", Email = "saved.contact@example.com", PhoneNumber = "+15550100" };
            settings.ContactsInfoList.Add(contact);
            settings.GroupContactsInfoList.Add(new GroupContactsInformation(new SList<ContactInformation>(new[] { contact }), "Night shift"));
            settings.CelsiusMode = false;
            int runs = settings.RunNumber;
            settings.SaveSettings();

            Assert.DoesNotContain("saved.contact", Encoding.ASCII.GetString(File.ReadAllBytes(SettingsFile.BaseSettingsFileName)));

            settings.ContactsInfoList.Clear();
            settings.GroupContactsInfoList.Clear();
            settings.CelsiusMode = true;
            settings.LoadSettings();

            Assert.False(SettingsFile.BaseSettings.CelsiusMode);
            Assert.Equal(runs + 1, SettingsFile.BaseSettings.RunNumber);
            ContactInformation loaded = SettingsFile.BaseSettings.ContactsInfoList.Single(c => c.Name == "Saved Contact");
            Assert.Equal("saved.contact@example.com", loaded.Email);
            GroupContactsInformation group = SettingsFile.BaseSettings.GroupContactsInfoList.Single(g => g.Name == "Night shift");
            Assert.Same(loaded, group.ContactList.Single());
            SettingsFile.BaseSettings.ContactsInfoList.Remove(loaded);
            SettingsFile.BaseSettings.GroupContactsInfoList.Remove(group);
            if (!existed) File.Delete(SettingsFile.BaseSettingsFileName);
            if (!backup) File.Delete(SettingsFile.BaseSettingsFileName_backup);
        }

        [Fact]
        public void UserCheckPassesWhereTheUserHasNoSid()
        {
            Assert.True(SettingsFile.BaseSettings.RunUACChecks());
        }

        [Fact]
        public void MonthlyEventFilesAreWrittenAndReadBack()
        {
            DateTime march = new DateTime(2031, 3, 30, 23, 0, 0), april = new DateTime(2031, 4, 2, 8, 0, 0);
            SettingsFile.BaseSettings.GeneralEventInformationList = new EventInformationList();
            SettingsFile.BaseSettings.GeneralEventInformationList.Add(new EventInformation(march, EventTypeEnum.DeviceStarted, "started"));
            SettingsFile.BaseSettings.GeneralEventInformationList.Add(new EventInformation(april, EventTypeEnum.DeviceStopped, "stopped"));
            EventInformationList.SaveGeneralEventList();

            // The March entries went to their own file and left the list; April stays.
            Assert.True(File.Exists(EventInformationList.GetFilePath() + "Events 2031-3"));
            Assert.Single(SettingsFile.BaseSettings.GeneralEventInformationList);

            EventInformationList both = EventInformationList.LoadEventList(march, april);
            Assert.Equal(new[] { "started", "stopped" }, both.Select(e => e.EventDescription));
            EventInformationList.LoadGeneralEventList(april);
            Assert.Equal(EventTypeEnum.DeviceStopped, SettingsFile.BaseSettings.GeneralEventInformationList.Single().EventType);
            File.Delete(EventInformationList.GetFilePath() + "Events 2031-3");
            File.Delete(EventInformationList.GetFilePath() + "Events 2031-4");

            // A month whose file cannot be written keeps its entries in the list.
            Directory.CreateDirectory(EventInformationList.GetFilePath() + "Events 2031-3");
            SettingsFile.BaseSettings.GeneralEventInformationList.Insert(0, new EventInformation(march, EventTypeEnum.DeviceStarted, "started"));
            EventInformationList.SaveGeneralEventList();
            Directory.Delete(EventInformationList.GetFilePath() + "Events 2031-3");
            Assert.Equal(2, SettingsFile.BaseSettings.GeneralEventInformationList.Count);
        }

        [Fact]
        public void ProductionSerialNumberListsAreMergedWithoutDuplicates()
        {
            string folder = SerialNumberCoordinator.k_DirPath;
            Directory.CreateDirectory(folder);
            try
            {
                Assert.True(SerialNumberCoordinator.SaveListToFile(Path.Combine(folder, "a.psn"), new List<string> { "00000003", "00000001" }));
                Assert.True(SerialNumberCoordinator.SaveListToFile(Path.Combine(folder, "b.psn"), new List<string> { "00000001", "00000002" }));
                SerialNumberCoordinator.SaveListToFile(Path.Combine(folder, "c.txt"), new List<string> { "00000009" });
                Assert.Equal(new[] { "00000001", "00000002", "00000003" }, new SerialNumberCoordinator().List);
            }
            finally { Directory.Delete(folder, true); }
        }
    }
}
