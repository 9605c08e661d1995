using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Xml;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using Xunit;

namespace norvavia.Tests
{
    /// <summary>
    /// The connectors of a Listener, which cannot be created under Mono: Message under the
    /// element's Id and Reply under ControlInit's ReplyId.
    /// </summary>
    public class ListenerConnectors : IObjectElement
    {
        /// <summary>
        /// Both connectors take any value. The test writes Message and reads Reply.
        /// </summary>
        public IVariable Message = new ConnectionVariable(typeof(object));
        public IVariable Reply = new ConnectionVariable(typeof(object));

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            // Message takes the element's own Id and Reply takes ControlInit's ReplyId. A schema
            // lacking either attribute fails here.
            Message.Id = new Guid(schema.Attributes["Id"].Value);
            Reply.Id = new Guid(schema.SelectSingleNode("ControlInit").Attributes["ReplyId"].Value);
        }

        public Guid Id { get { return Message.Id; } }

        /// <summary>
        /// Any other id gives null.
        /// </summary>
        public IVariable GetField(Guid id) { return id == Message.Id ? Message : id == Reply.Id ? Reply : null; }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector() { return null; }

        public void Dispose() { }
    }

    public class CompiledModuleTests
    {
        private static XmlDocument MainSchema(Assembly module, string resourceName)
        {
            // The module embeds its package as a zip resource, and the Main.xml entry holds the
            // main schema.
            using (ZipArchive package = new ZipArchive(module.GetManifestResourceStream(resourceName), ZipArchiveMode.Read))
            using (StreamReader reader = new StreamReader(package.GetEntry("Main.xml").Open()))
                return Schema.Doc(reader.ReadToEnd());
        }

        private static Guid SchemaId(XmlDocument schema)
        {
            return new Guid(schema.SelectSingleNode("Schema/@Id").Value);
        }

        [Fact]
        public void EachCompiledModuleStartsItsEmbeddedPackage()
        {
            XmlDocument marketData = MainSchema(typeof(MarketDataYahoo.DataServer).Assembly, "MarketDataYahoo.modcs");
            XmlDocument chartView = MainSchema(typeof(StockChartView.ObjectBuilder).Assembly, "StockChartView.modcs");

            // Whatever the modules log while starting is collected rather than asserted. Only the
            // registered schemas are checked.
            Schema.ErrorLog(() =>
            {
                MarketDataYahoo.DataServer.GetMarketData("MSFT", new DateTime(2015, 1, 5), new DateTime(2015, 1, 7));
                StockChartView.ObjectBuilder.CreateStockChartView();
            });

            Assert.NotNull(Applicatoncs.GetSchemaById(SchemaId(marketData)));
            Assert.NotNull(Applicatoncs.GetSchemaById(SchemaId(chartView)));
        }

        [Fact]
        public void MarketDataYahooAnswersAMessageWithTheClosingPrices()
        {
            XmlDocument schema = MainSchema(typeof(MarketDataYahoo.DataServer).Assembly, "MarketDataYahoo.modcs");
            // The Listener's control type is swapped for ListenerConnectors, so the test can write
            // the message and read the reply itself.
            XmlAttribute listenerType = (XmlAttribute)schema.SelectSingleNode("//ObjectElement[contains(@ControlType, '.Listener,')]/@ControlType");
            listenerType.Value = typeof(ListenerConnectors).AssemblyQualifiedName;
            GeneralObject main = new GeneralObject(schema, "");
            ListenerConnectors listener = (ListenerConnectors)main.TryGetElement(new Guid(listenerType.OwnerElement.GetAttribute("Id")));

            // The message is the symbol, first day and last day. The reply must already be set
            // when this assignment returns.
            listener.Message.Value = new object[] { "MSFT", new DateTime(2015, 1, 5), new DateTime(2015, 1, 7) };

            // One closing price per day from 5 to 7 January, in day order.
            Assert.Equal(new[] { 46.54, 45.68, 45.54 }, listener.Reply.Value);
        }
    }
}
