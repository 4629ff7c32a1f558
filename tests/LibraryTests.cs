/*
 * Registers an observer on Facade, sends a Vector3 body with type "hit", removes the observer and
 * sends again. Only the first notification must arrive, as Notification<Vector3>, and the name
 * must have no observer left.
 */
using System;
using System.Collections.Generic;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using UnityEngine;
using Xunit;

namespace LCC.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void FacadeNotificationReachesItsObserverAsNotificationOfTheBodyTypeUntilRemoved()
        {
            var received = new List<INotification>();
            Action<INotification> observer = received.Add;
            Facade.Instance.RegisterObserver("tests/facade", observer);
            Facade.Instance.SendNotification("tests/facade", new Vector3(1f, 2f, 3f), "hit");
            Facade.Instance.RemoveObserver("tests/facade", observer);
            // Sent after removal, so it must not reach the list.
            Facade.Instance.SendNotification("tests/facade", Vector3.zero);

            var note = Assert.IsType<Notification<Vector3>>(Assert.Single(received));
            Assert.Equal(new Vector3(1f, 2f, 3f), note.Body);
            Assert.Equal("hit", note.Type);
            Assert.False(Facade.Instance.HasObserver("tests/facade"));
        }
    }
}
