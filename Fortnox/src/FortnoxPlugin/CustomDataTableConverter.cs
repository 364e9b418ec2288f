using System;
using System.Data;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FortnoxPlugin
{
    /// <summary>
    /// Reads a JSON array of objects into a DataTable, one column per property in the order the
    /// properties first appear, so a property that only later objects have adds its column then.
    /// A column is typed from the first value it gets (null gives string, and every number gives
    /// decimal, so that whole and fractional numbers share a column); null is stored as DBNull,
    /// and a nested array or object as its JSON text.
    /// </summary>
    public class CustomDataTableConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(DataTable).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("CustomDataTableConverter only reads tables.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            DataTable dataTable = new DataTable();
            reader.ReadAndAssert("Expected an object or the end of the array.");
            while (reader.TokenType == JsonToken.StartObject)
            {
                DataRow row = dataTable.NewRow();
                reader.ReadAndAssert("Expected a property or the end of the object.");
                while (reader.TokenType == JsonToken.PropertyName)
                {
                    string columnName = (string)reader.Value;
                    reader.ReadAndAssert("Expected the value of " + columnName + ".");
                    object value;
                    Type valueType;
                    if (reader.TokenType == JsonToken.StartArray || reader.TokenType == JsonToken.StartObject)
                    {
                        value = JToken.ReadFrom(reader).ToString(Formatting.None);
                        valueType = typeof(string);
                    }
                    else
                    {
                        value = reader.Value ?? DBNull.Value;
                        valueType = reader.ValueType ?? typeof(string);
                    }
                    if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
                    {
                        value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                        valueType = typeof(decimal);
                    }
                    if (!dataTable.Columns.Contains(columnName))
                    {
                        dataTable.Columns.Add(columnName, valueType);
                    }
                    row[columnName] = value;
                    reader.ReadAndAssert("Expected a property or the end of the object.");
                }
                dataTable.Rows.Add(row);
                reader.ReadAndAssert("Expected an object or the end of the array.");
            }
            return dataTable;
        }
    }
}
