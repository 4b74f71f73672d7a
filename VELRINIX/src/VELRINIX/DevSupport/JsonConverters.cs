/*
 * Provides JSON converters for DataTable, Printer and MailMessage and caches a serializer that has
 * all three registered. Each converter writes its value as one flat JSON object. The DataTable and
 * Printer readers walk the tokens property by property, while the MailMessage reader loads the
 * whole object first, so its property order does not matter.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VELRINIX.App;

namespace VELRINIX.DevSupport
{
    /// <summary>
    /// Builds the Newtonsoft serializer that knows how to write and read DataTable, Printer and
    /// MailMessage values.
    /// </summary>
    class JsonConverters
    {
        private static JsonSerializer sSerializer;

        /// <summary>
        /// Returns one shared serializer, created on the first call. The null check has no lock, so
        /// two threads making the first call together can each build one, and the last to be
        /// assigned wins; it is shared only once its converters are added.
        /// </summary>
        public static JsonSerializer CreateSerializer()
        {
            if (sSerializer != null)
                return sSerializer;

            JsonSerializer serializer = new JsonSerializer();
            serializer.Converters.Add(new DTConverter());
            serializer.Converters.Add(new PrinterConverter());
            serializer.Converters.Add(new MailConverter());

            return sSerializer = serializer;
        }

        internal class DTConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DataTable);
            }
            /// <summary>
            /// The reader arrives on the StartObject token. Each loop pass takes a property name,
            /// reads its value with a ReadAs call, then moves on. The end-of-object token has no
            /// string value, so it ends the loop and leaves the reader there, where Newtonsoft
            /// expects a converter to stop. A null token gives null.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                DataTable dataTable = new DataTable();

                reader.Read();  //tableName
                while (reader.Value is string propName)
                {
                    switch (propName)
                    {
                        case "tableName":
                            dataTable.TableName = reader.ReadAsString();
                            break;
                        // The schema has to be read before the data, because ReadXml fills the
                        // columns that the schema defines; WriteJson writes the two in that order.
                        case "xmlSchema":
                            var sr = new StringReader(reader.ReadAsString());
                            dataTable.ReadXmlSchema(sr);
                            break;
                        case "xmlData":
                            var sr2 = new StringReader(reader.ReadAsString());
                            dataTable.ReadXml(sr2);
                            break;
                    }
                    reader.Read();  //Start of next field
                }
                return dataTable;
            }

            /// <summary>
            /// Writes the table name, the XML schema and the XML rows as three string properties;
            /// column types and row values survive only through the XML text.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();

                DataTable dataTable = (DataTable)value;
                writer.WritePropertyName("tableName");
                writer.WriteValue(dataTable.TableName);

                var sw = new StringWriter();
                dataTable.WriteXmlSchema(sw);
                writer.WritePropertyName("xmlSchema");
                writer.WriteValue(sw.ToString());

                sw = new StringWriter();
                dataTable.WriteXml(sw);
                writer.WritePropertyName("xmlData");
                writer.WriteValue(sw.ToString());

                writer.WriteEndObject();
            }
        }

        internal class PrinterConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Printer);
            }
            /// <summary>
            /// Rebuilds only the printer name, copies, page range and duplex; other settings keep
            /// the defaults of a new PrinterSettings before Printer.CreatePrinter builds the
            /// printer. A missing or null number makes .Value throw.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                var settings = new System.Drawing.Printing.PrinterSettings();
                reader.Read();  //printerName
                while (reader.Value is string propName)
                {
                    switch (propName)
                    {
                        case "printerName":
                            settings.PrinterName = reader.ReadAsString();
                            break;
                        case "copies":
                            // Copies is a short, so the Int32 read is narrowed back; duplex is
                            // stored as its enum number and cast back the same way.
                            settings.Copies = (short)reader.ReadAsInt32().Value;
                            break;
                        case "fromPage":
                            settings.FromPage = reader.ReadAsInt32().Value;
                            break;
                        case "toPage":
                            settings.ToPage = reader.ReadAsInt32().Value;
                            break;
                        case "duplex":
                            settings.Duplex = (System.Drawing.Printing.Duplex)reader.ReadAsInt32().Value;
                            break;
                    }
                    reader.Read();  //Start of next field
                }
                return Printer.CreatePrinter(settings);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Reads the settings through the printer's page settings and writes the same five
                // fields that ReadJson expects.
                var printer = (Printer)value;
                var settings = printer.PageSettings.PrinterSettings;

                writer.WriteStartObject();

                writer.WritePropertyName("printerName");
                writer.WriteValue(settings.PrinterName);
                writer.WritePropertyName("copies");
                writer.WriteValue(settings.Copies);
                writer.WritePropertyName("fromPage");
                writer.WriteValue(settings.FromPage);
                writer.WritePropertyName("toPage");
                writer.WriteValue(settings.ToPage);
                writer.WritePropertyName("duplex");
                writer.WriteValue((int)settings.Duplex);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Stores a MailMessage by its from, to, subject and body, since Newtonsoft can rebuild
        /// neither its MailAddress values nor its Encoding properties.
        /// </summary>
        internal class MailConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(MailMessage);
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                // JObject.Load consumes the whole object and leaves the reader on its end token. A
                // missing "from" or "to" makes the conversion throw.
                JObject obj = JObject.Load(reader);
                var message = new MailMessage();
                message.From = new MailAddress((string)obj["from"]);
                foreach (JToken to in obj["to"])
                    message.To.Add((string)to);
                message.Subject = (string)obj["subject"];
                message.Body = (string)obj["body"];
                return message;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var message = (MailMessage)value;
                new JObject(
                    new JProperty("from", message.From?.ToString()),
                    new JProperty("to", new JArray(message.To.Select(x => x.ToString()))),
                    new JProperty("subject", message.Subject),
                    new JProperty("body", message.Body)).WriteTo(writer);
            }
        }
    }
}
