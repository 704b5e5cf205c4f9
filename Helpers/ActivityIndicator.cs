using System;
using System.Collections.ObjectModel;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Keeps the activities that are running; each GetDisposable adds one, and disposing what it
    /// returns ends that activity.
    /// </summary>
    public class ActivityIndicator
    {
        public double ScaleFactor { get; set; } = 1.0;

        public ObservableCollection<string> Activities { get; } = new ObservableCollection<string>();

        public IDisposable GetDisposable(string message)
        {
            // Adds and removes lock the same collection, so calls from several threads do not
            // interleave.
            lock (Activities)
                Activities.Add(message);
            return new Activity(this, message);
        }

        private class Activity : IDisposable
        {
            private ActivityIndicator owner;
            private readonly string message;

            public Activity(ActivityIndicator owner, string message)
            {
                this.owner = owner;
                this.message = message;
            }

            public void Dispose()
            {
                // A second Dispose does nothing, so each activity removes its message once.
                if (owner == null)
                    return;
                lock (owner.Activities)
                    owner.Activities.Remove(message);
                owner = null;
            }
        }
    }
}
