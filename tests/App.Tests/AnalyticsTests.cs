using System;
using System.Linq;
using System.Threading;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Stubs;
using Xunit;

namespace App.Tests
{
    [Collection("stub server")]
    public class AnalyticsTests
    {
        [Fact]
        public void TrackerHitReachesCollectorWithFieldsEscaped()
        {
            // as DeviceConnectionMonitor sends it: the label holds spaces, ';' and '='
            var tracker = new Tracker(new GeneralMeasurements("UA-12345-6", "1", @"SOFTWARE\Vendor\App"));
            string label = "iPhone X;sync supported = True&more";
            Assert.True(tracker.AddMeasurement(new EventMeasurement("App", "Actions", "Device connected", label, "1.2.3", 0)));

            Assert.True(tracker.Track());

            string hit = WaitForHit(h => h.Contains("ea=Device%20connected"));
            var query = System.Web.HttpUtility.ParseQueryString(hit);
            Assert.Equal("UA-12345-6", query["tid"]);
            Assert.Equal("event", query["t"]);
            Assert.Equal("Actions", query["ec"]);
            Assert.Equal(label, query["el"]);
            Assert.Equal("1.2.3", query["av"]);
        }

        [Fact]
        public void ExceptionHitCarriesMessageWhole()
        {
            var tracker = new Tracker(new GeneralMeasurements("UA-1-1", "1", "none"));
            tracker.AddMeasurement(new Exceptions("Bad & wrong: a=b?", true, "App", "1.0.0"));
            tracker.Track();

            string hit = WaitForHit(h => h.Contains("t=exception"));
            var query = System.Web.HttpUtility.ParseQueryString(hit);
            Assert.Equal("Bad & wrong: a=b?", query["exd"]);
            Assert.Equal("1", query["exf"]);
        }

        [Fact]
        public void IllFormedTrackingIdIsRefused()
        {
            // the placeholder id that the main program passes
            Assert.Throws<ArgumentException>(() => new GeneralMeasurements("UA-XXXXXXXX-X", "1", "none"));
        }

        private static string WaitForHit(Func<string, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                string hit = StubServer.AnalyticsHits.FirstOrDefault(match);
                if (hit != null)
                    return hit;
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("no such hit reached the stand-in collector");
        }
    }
}
