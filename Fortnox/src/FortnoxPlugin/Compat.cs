using System;
using Newtonsoft.Json;

namespace FortnoxPlugin
{
    public static class Compat
    {
        // Helper method for advancing and asserting there is still data to read
        public static void ReadAndAssert(this JsonReader reader, string DebugMessage)
        {
            bool read = reader.Read();

            // If we reached the end of the data, then we are done!
            if (reader.TokenType == JsonToken.None)
            {
                return;
            }
            // Assert we have some more data to read
            else if (!read)
            {
                throw new Exception("JSON was malformed. "+ DebugMessage);
            }
        }
    }
}
