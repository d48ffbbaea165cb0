using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Caltavex.Common;
using Caltavex.Common.Events;
using Caltavex.Common.Events.Inspector;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Queries;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>Events built, written as XML and read back, and the rules that sort them.</summary>
    public class EventTests
    {
        [Fact]
        public void EventIsWrittenAsXmlAndReadBack()
        {
            Event ev = new Event(Event.Ids.ServerDeviceAccessKeyGranted, Event.Types.Alert, Event.Scopes.Storage | Event.Scopes.File, "CORP\\alice");
            ev[Event.Attributes.FileName] = "report.docx";
            ev.EventEncodingOffset = 128;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ev.ToString());
            Event read = new Event(doc.DocumentElement);

            Assert.Equal(ClientEventConstants.EventXmlTag, doc.DocumentElement.Name);
            Assert.Equal(Event.Ids.ServerDeviceAccessKeyGranted, read.Id);
            Assert.Equal(Event.Types.Alert, read.Type);
            Assert.Equal(Event.Scopes.Storage | Event.Scopes.File, read.Scope);
            Assert.Equal("CORP\\alice", read.User);
            Assert.Equal("report.docx", read[Event.Attributes.FileName]);
            Assert.Equal(128, read.EventEncodingOffset);
            Assert.Equal(-1, read.EventEncodingLength);
            Assert.False(read.Contains(Event.Attributes.DiskSize));
            Assert.Equal(ev.LocalTime, read.LocalTime);
            Assert.Equal(ev.LocalTime.ToUniversalTime(), read.GMTTime);
            Assert.Equal(0, read.LocalTime.Millisecond);
        }

        [Fact]
        public void EventsMissingTheirValuesAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => new Event(null));

            // this constructor leaves the type unset
            Event ev = new Event(Event.Ids.ClientBlocked, Event.Scopes.Storage);
            Assert.Throws<XmlException>(() => ev.Type);

            ev[Event.Attributes.Id] = "not an id";
            Assert.Throws<ArgumentException>(() => ev.Id);
        }

        [Theory]
        [InlineData(Event.Scopes.Admin, Event.Ids.ClientSuspended, DataSource.Types.AdminEvents)]
        [InlineData(Event.Scopes.Admin, Event.Ids.ClientEncryptionInitialized, DataSource.Types.DeviceEvents)]
        [InlineData(Event.Scopes.Admin, Event.Ids.ClientIHDEOSNotSupported, DataSource.Types.HDEEvents)]
        [InlineData(Event.Scopes.Admin, Event.Ids.ClientBlocked, DataSource.Types.Unknown)]
        [InlineData(Event.Scopes.Mobile, Event.Ids.MobileAppDetected, DataSource.Types.AdminEvents)]
        [InlineData(Event.Scopes.Mobile, Event.Ids.MobileDeviceLocked, DataSource.Types.DataEvents)]
        [InlineData(Event.Scopes.Storage, Event.Ids.ClientBlocked, DataSource.Types.DeviceEvents)]
        [InlineData(Event.Scopes.KeyLogger, Event.Ids.ClientBlocked, DataSource.Types.Unknown)]
        public void ClientEventsAreSortedIntoTheirDataSource(Event.Scopes scope, Event.Ids id, DataSource.Types expected)
        {
            Assert.Equal(expected, EventUtils.GetClientEventSourceType(scope, id));
        }

        [Fact]
        public void FeaturesComeFromTheEventIdBeforeTheScope()
        {
            Event encrypted = new Event(Event.Ids.ClientFileEncrypted, Event.Types.Log, Event.Scopes.File, "alice");
            Event blocked = new Event(Event.Ids.ClientBlocked, Event.Types.Log, Event.Scopes.File, "alice");

            Assert.Equal(new[] { ApplicationFeatures.Encryptor }, EventUtils.GetApplicationFeatures(encrypted));
            Assert.Equal(new[] { ApplicationFeatures.Protector }, EventUtils.GetApplicationFeatures(blocked));
        }

        [Fact]
        public void DispatchedIdIsTheOneTheEventIdCarries()
        {
            Assert.Equal(1005, EventUtils.GetDispatchedEventId(Event.Ids.ClientBlocked));
            Assert.Equal(33004, EventUtils.GetDispatchedEventId(Event.Ids.ServerDeviceAccessKeyGranted));
            // a value that names no single member carries none
            Assert.Equal(0, EventUtils.GetDispatchedEventId(Event.Ids.ClientBlocked | Event.Ids.ClientReadOnly));
        }

        [Fact]
        public void ContextPredicateTraceKeepsItsDefinitionAndRevision()
        {
            ContextPredicateTrace trace = new ContextPredicateTrace();
            trace.DefEntry = "1073741843,12,3";
            trace.ValuesDefId = 7;
            trace.ValuesDefRev = 2;
            trace.Parameter = "DataFormat";
            trace.Operator = ConditionalOperators.Exist;
            trace.AddItemRef(new ItemRef(4, -1, null));

            ContextPredicateTrace read = (ContextPredicateTrace)PredicateTraceFactory.ParsePredicate(trace.ToXml(new XmlDocument()));

            Assert.Equal(7, read.ValuesDefId);
            Assert.Equal(2, read.ValuesDefRev);
            Assert.Equal(ConditionalOperators.Exist, read.Operator);
            Assert.Equal("DataFormat", read.Parameter);
            Assert.Equal(4, Assert.Single(read.ItemsRefList).ItemId);
        }

        [Fact]
        public void QueryDataInAListIsReadBackWhole()
        {
            QueryData first = new QueryData();
            first[QueryData.Fields.User] = "alice";
            QueryData second = new QueryData();
            second[QueryData.Fields.FileName] = "report.docx";
            XmlSerializer serializer = new XmlSerializer(typeof(List<QueryData>));
            StringWriter text = new StringWriter();
            serializer.Serialize(text, new List<QueryData> { first, second });

            List<QueryData> read = (List<QueryData>)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Equal(2, read.Count);
            Assert.Equal("alice", read[0][QueryData.Fields.User]);
            Assert.Equal("report.docx", read[1][QueryData.Fields.FileName]);
        }

        [Fact]
        public void IncidentDataWithoutAValueOrLocationsIsWrittenAndReadBack()
        {
            IDictionary<string, object> read = DataIncidentXmlHandler.DesearlizeDictionary(
                DataIncidentXmlHandler.SearlizeDictionary(new Dictionary<string, object> { { "Recipient", null }, { "Size", 12 } }));
            MatchedItem item = MatchedItem.Parse(new MatchedItem(4, 1, null, 2, "4111", 4).ToXml(new XmlDocument(), true));

            Assert.Null(read["Recipient"]);
            Assert.Equal(12, read["Size"]);
            Assert.Empty(item.Locations);
        }
    }
}
