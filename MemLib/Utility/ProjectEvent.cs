/*
 * Raises ASP.NET health monitoring error events from a message, a severity and an event code. The
 * static Raise picks one of three nested exception types by severity to carry the message, wraps
 * it in a ProjectEvent and raises it. Each instance keeps a StringBuilder of timestamps, started
 * in the constructor and extended in Raise, which FormatCustomEventDetails writes between start
 * and end markers when the event is formatted. The accessors expose request URL, thread ID and
 * process name from the base event data.
 */
using System.Text;
using MemLib.Classes.Enums;
using System.Web.Management;

namespace MemLib.Utility
{
    #region Class

    public class ProjectEvent : WebErrorEvent
    {
        #region Members

        #region Custom Exceptions

        /// <summary>
        /// These exception types carry no behaviour of their own; they only let the logged
        /// exception's type show the severity.
        /// </summary>
        public class LogInfo : System.Exception
        {
            public LogInfo() { }
            public LogInfo(string message): base(message){ }
            public LogInfo(string message, System.Exception innerException): base(message, innerException){ }
        }

        public class LogWarn : System.Exception
        {
            public LogWarn() { }
            public LogWarn(string message) : base(message) { }
            public LogWarn(string message, System.Exception innerException) : base(message, innerException) { }
        }
        
        public class LogError : System.Exception
        {
            public LogError() { }
            public LogError(string message) : base(message) { }
            public LogError(string message, System.Exception innerException) : base(message, innerException) { }
        }

        #endregion

        /// <summary>
        /// Holds the creation text set in the constructor and the raise text added by Raise, in
        /// that order.
        /// </summary>
        private StringBuilder eventInfo;
        #endregion

        #region Methods

        #region Static Methods

        public static void Raise(string msg, ErrorType type, int eventCode)
        {
            System.Exception exObj;

            // Information, Warning and Error map to LogInfo, LogWarn and LogError; any other
            // ErrorType value falls back to a plain Exception.
            switch (type)
            {
                case ErrorType.Information:
                    exObj = new LogInfo(msg);
                    break;
                case ErrorType.Warning:
                    exObj = new LogWarn(msg);
                    break;
                case ErrorType.Error:
                    exObj = new LogError(msg);
                    break;
                default:
                    exObj = new System.Exception(msg);
                    break;
            }

            // The exception is never thrown; it only carries the message into the event.
            ProjectEvent e = new ProjectEvent( exObj.Message, exObj.Source, eventCode, exObj );
            e.Raise();
        }

        public static void Raise(string msg, ErrorType type)
        {
            // Uses 200000 as the event code when the caller gives none.
            ProjectEvent.Raise(msg, type, 200000);
        }

        #endregion

        #region Instance Methods

        public ProjectEvent(string msg, object eventSource, int eventCode, System.Exception e)
            : base(msg, eventSource, eventCode, e)
        {
            // Both constructors set up eventInfo, because Raise and FormatCustomEventDetails
            // append to and read it unguarded.
            this.eventInfo = new StringBuilder();
            this.eventInfo.Append(string.Format( "Event created at: {0}", this.EventTime ));
        }

        public ProjectEvent(string msg, object eventSource, int eventCode, int detailedCode, System.Exception e)
            : base(msg, eventSource, eventCode, detailedCode, e)
        {
            this.eventInfo = new StringBuilder();
            this.eventInfo.Append(string.Format( "Event created at: {0}", this.EventTime ));
        }

        /// <summary>
        /// Records the raise time before handing the event to the health monitoring system, so the
        /// formatted details contain it.
        /// </summary>
        public override void Raise()
        {
            this.eventInfo.Append( string.Format( "Event raised at: {0}", this.EventTime ) );            
            base.Raise();
        }

        public string GetRequestInfo()
        {
            return this.RequestInformation.RequestUrl;
        }

        public string GetThreadInfo()
        {
            return this.ThreadInformation.ThreadID.ToString();
        }

        public string GetProcessInfo()
        {
            return this.ProcessInformation.ProcessName;
        }

        /// <summary>
        /// Writes the timestamp text one indentation level deeper, between marker lines, after a
        /// blank line that separates it from the inherited details.
        /// </summary>
        public override void FormatCustomEventDetails(WebEventFormatter formatter)
        {
            // Format the inherited details first, then append the 
            // custom data.
            base.FormatCustomEventDetails(formatter);
            formatter.AppendLine("");
            formatter.IndentationLevel += 1;
            formatter.AppendLine("** ErrorEvent Start **");
            formatter.AppendLine(this.eventInfo.ToString());
            formatter.AppendLine("** ErrorEvent End **");
            // Restores the indentation level so later formatting is not shifted.
            formatter.IndentationLevel -= 1;
        }

        #endregion

        #endregion
    }
    #endregion
}
