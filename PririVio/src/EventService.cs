/*
 * Lets code publish text messages to any subscribers of JobServiceEvent; each message carries its
 * text and the time it was created, and nothing happens when no one has subscribed.
 */
using System;

namespace PririVio
{
    public class EventService
    {
        public delegate void EventHandler(EventService es, JobServiceEventMessage e);
        public event EventHandler JobServiceEvent;

        public void Message(string Message)
        {
            JobServiceEventMessage e = new JobServiceEventMessage();
            e.Message = Message;
            JobServiceEvent?.Invoke(this, e);
        }

    }

    public class JobServiceEventMessage : EventArgs
    {
        public string Message { get; set; }
        public DateTime Time = DateTime.Now;
    }
}
