/*
 * Tests for the shared tools: the mediator's delivery by message, registry values read with
 * defaults, and the parsing of condition expressions found in the UI assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Mediator;
using Common.Tools;
using Xunit;

namespace SolraVio.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// A message type of its own, so this test's registrations go to the Mediator instance
        /// keyed by this enum.
        /// </summary>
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

            // Both First callbacks run, in the order they were registered; the Second callback is
            // not called.
            Assert.Equal(new[] { "a:7", "b:7" }, received);
        }

        [Fact]
        public void RegistryValuesNotWrittenReadAsTheirDefaults()
        {
            // A fresh key on each run, so values written by earlier runs cannot be read back.
            var path = @"Software\SolraVioTests\" + Guid.NewGuid().ToString("N") + @"\UserSettings";
            using (var session = new Regedit(Hive.LocalMachine, path).OpenSession())
            {
                session.SetValue("Volume", 42.5);
            }

            using (var session = new Regedit(Hive.LocalMachine, path).OpenReadonlySession())
            {
                Assert.False(session.GetValue("IsRepeat", false));
                Assert.Equal(75.0, session.GetValue("Missing", 75.0));
            }
        }

        [Fact]
        public void AConditionExpressionTakesAnOperatorRightBeforeABraceAndRejectsAnUnknownOne()
        {
            // The evaluator is looked up by its full name in the assembly of AccountViewModel and
            // built through reflection.
            var evaluator = typeof(SolraVio.UI.ViewModels.AccountViewModel).Assembly.GetType("SolraVio.UI.Conditions.ConditionExpressionEvaluator");

            Activator.CreateInstance(evaluator, "{1}>{2}");
            Activator.CreateInstance(evaluator, "!({1})");

            // Activator.CreateInstance wraps an exception thrown by the constructor in a
            // TargetInvocationException, so the constructor's own ArgumentException is the inner
            // one.
            var error = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(evaluator, "{1}&|{2}"));
            Assert.IsType<ArgumentException>(error.InnerException);
        }
    }
}
