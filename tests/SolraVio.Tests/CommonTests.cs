using System;
using System.Collections.Generic;
using Common.Commands;
using Common.Mediator;
using Common.Tools;
using Xunit;

namespace SolraVio.Tests
{
    public class CommonTests
    {
        private enum Message
        {
            First,
            Second
        }

        [Fact]
        public void MediatorDeliversAMessageWithItsArgumentToEveryCallbackRegisteredForIt()
        {
            var received = new List<string>();
            Mediator<Message>.Instance.Register(o => received.Add("a:" + o), Message.First);
            Mediator<Message>.Instance.Register(o => received.Add("b:" + o), Message.First);
            Mediator<Message>.Instance.Register(o => received.Add("other:" + o), Message.Second);

            Mediator<Message>.Instance.NotifyColleagues(Message.First, 7);

            Assert.Equal(new[] { "a:7", "b:7" }, received);
        }

        [Fact]
        public void SeekCommandTakesADoubleOrAStringParameter()
        {
            var positions = new List<double>();
            var command = new DelegateCommand<double>(positions.Add);

            command.Execute(12.5);
            command.Execute("40.25");

            Assert.Equal(new[] { 12.5, 40.25 }, positions);
        }

        [Fact]
        public void RegistryValuesReadBackWithDefaultsWhereNothingWasWritten()
        {
            var path = @"Software\SolraVioTests\" + Guid.NewGuid().ToString("N") + @"\UserSettings";
            using (var session = new Regedit(Hive.LocalMachine, path).OpenSession())
            {
                session.SetValue("Volume", 42.5);
                session.SetValue("IsShuffle", true);
                session.SetValue("Playlist", "abc");
            }

            using (var session = new Regedit(Hive.LocalMachine, path).OpenReadonlySession())
            {
                Assert.Equal(42.5, session.GetValue("Volume", 75.0));
                Assert.True(session.GetValue("IsShuffle", false));
                Assert.Equal("abc", session.GetValue("Playlist", string.Empty));
                Assert.False(session.GetValue("IsRepeat", false));
                Assert.Equal(75.0, session.GetValue("Missing", 75.0));
            }
        }
    }
}
