using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.Settings;
using Xunit;

namespace DataNetBase.Tests
{
    [Collection("Suite")]
    public class ContactsMailTests
    {
        static ContactInformation Working(string Name, bool AtWork)
        {
            DateTime now = DateTime.Now;
            return new ContactInformation
            {
                Name = Name, Email = Name + "@example.com",
                StartWorkingTime = AtWork ? now.AddHours(-1) : now.AddHours(1),
                StopWorkingTime = now.AddHours(AtWork ? 1 : 2),
            };
        }

        [Fact]
        public void WorkingHoursAndVacations()
        {
            Assert.True(new ContactInformation().ConatctIsWorking());
            Assert.True(Working("day", true).ConatctIsWorking());
            Assert.False(Working("off", false).ConatctIsWorking());
            ContactInformation onVacation = Working("away", true);
            onVacation.VacationFromDate = DateTime.Today.AddDays(-1);
            onVacation.VacationToDate = DateTime.Today;
            Assert.False(onVacation.ConatctIsWorking());
        }

        [Fact]
        public void PhoneNumbersMatchAcrossDialingForms()
        {
            ContactInformation contact = new ContactInformation { PhoneNumber = "+15551234567" };
            Assert.True(contact.SamePhoneNumber("05551234567"));
            Assert.False(contact.SamePhoneNumber("+15551234568"));
            Assert.False(new ContactInformation { PhoneNumber = "12345" }.SamePhoneNumber("12345"));
        }

        [Fact]
        public void AlarmMailReachesTheWorkingGroupMembers()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                EmailProfileInformation profile = new EmailProfileInformation("Test") { Server = "127.0.0.1", Port = sink.Port, From = "logger@example.com", Username = "", Password = "" };
                profile.Reload();
                ContactInformation day = Working("day", true), off = Working("off", false), single = Working("single", true);
                GroupContactsInformation group = new GroupContactsInformation(new SList<ContactInformation>(new[] { day, off }), "Shift");
                TestLogger logger = new TestLogger(4711) { Comment = "Cold room" };

                profile.SendEmail(logger, "High alarm", "Cold room above 8 °C", new List<BaseContactInformation> { group, single, day }, null, true);

                Tuple<List<string>, string> mail = sink.Mails.Single();
                Assert.Equal(new[] { "day@example.com", "single@example.com" }, mail.Item1.OrderBy(r => r));
                Assert.Contains("Subject: High alarm", mail.Item2);
            }
        }

        [Fact]
        public void AlarmMailIsSentWhenTheSelectedProfileIsPastTheList()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                EmailProfileInformation profile = new EmailProfileInformation("Test") { Server = "127.0.0.1", Port = sink.Port, From = "logger@example.com", Username = "", Password = "" };
                profile.Reload();
                // Settings saved when there were more profiles keep a higher index.
                EmailProfileInformationManager manager = new EmailProfileInformationManager { profile };
                manager.SelectedIndex = 3;

                manager.SendEmail(new TestLogger(4711), "High alarm", "text", new List<BaseContactInformation> { Working("day", true) }, null, true);

                Assert.Equal(new[] { "day@example.com" }, sink.Mails.Single().Item1);
            }
        }
    }
}
