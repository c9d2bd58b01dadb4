using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Xunit;

namespace Program.Tests.Support
{
    public class EventTests
    {
        [Fact]
        public void HandlersRunInRegistrationOrderAndClearProjectDropsOnlyProjectOnes()
        {
            var calls = new List<string>();
            // With true, a throwing handler is logged instead of rethrown.
            var ev = new Event<string>(true);
            EventHandler<string> project = (s, e) => calls.Add("project " + e);
            ev.RegisterPermanent((s, e) => calls.Add("first " + e));
            ev.RegisterProject(project);
            ev.RegisterPermanent((s, e) => calls.Add("last " + e));

            ev.Invoke(this, "a");
            // ClearProject acts on every event at once and removes only project handlers;
            // permanent ones keep their order.
            EventHandling.ClearProject();
            ev.Invoke(this, "b");
            ev.RegisterProject(project);
            // Unregister removes a project handler as well, so "c" reaches only the permanent
            // ones.
            ev.Unregister(project);
            ev.Invoke(this, "c");

            Assert.Equal(new[] { "first a", "project a", "last a", "first b", "last b", "first c", "last c" }, calls);
        }

        [Fact]
        public void FailingHandlerIsLoggedAndSkippedOnlyWhenLoggingErrors()
        {
            int after = 0;
            var logged = new Event(true);
            var thrown = new Event(false);
            foreach (var ev in new[] { logged, thrown })
            {
                ev.RegisterPermanent((s, e) => { throw new InvalidOperationException("handler"); });
                ev.RegisterPermanent((s, e) => after++);
            }

            logged.Invoke(this, EventArgs.Empty);
            Assert.Equal(1, after);
            // With false the exception escapes Invoke and the handler after it never runs, so
            // after stays 1.
            Assert.Throws<InvalidOperationException>(() => thrown.Invoke(this, EventArgs.Empty));
            Assert.Equal(1, after);
        }
    }
}
