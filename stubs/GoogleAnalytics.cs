// Stand-in for the Google Analytics Measurement Protocol client, which no registry here serves:
// the tracker writes each measurement to the trace log and sends nothing anywhere.
using System.Diagnostics;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    public interface IMeasurement
    {
    }

    public class EventMeasurement : IMeasurement
    {
        private readonly string _text;

        public EventMeasurement(string applicationName, string category, string action, string label, string applicationVersion)
        {
            _text = $"{applicationName} {applicationVersion}: {category}/{action}/{label}";
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace GoogleAnalytics.MeasurementProtocol
{
    public class MeasurementTracker
    {
        public bool Track(IMeasurement measurement)
        {
            Trace.WriteLine("Measurement: " + measurement);
            return true;
        }
    }
}
