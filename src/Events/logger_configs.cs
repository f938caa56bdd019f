/*
 * Reads and writes the logger config: a "suppress" array of objects, each holding a "channel"
 * string. GameContext's static constructor reads it from a resource and passes it to
 * NILogger.setConfig.
 */
using System.Collections.Generic;
using ni.serialization;

namespace Events
{
    public class ComponentKey : ISerializable
    {
        public string channel;

        public ComponentKey(string channelName)
        {
            channel = channelName;
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("channel", channel);
        }

        /// <summary>
        /// A missing channel key reads as an empty string.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            channel = serializer.getString("channel", "");
        }
    }

    public class LoggerConfig : ISerializable
    {
        public readonly List<ComponentKey> mySuppressedChannels = new List<ComponentKey>();

        /// <summary>
        /// Writes items in list order, so serialize followed by unSerialize into a fresh config
        /// gives the same channels.
        /// </summary>
        public void serialize(JsonSerializer serializer)
        {
            JsonSerializer.Array array = serializer.addArray("suppress");
            foreach (ComponentKey suppressed in mySuppressedChannels)
            {
                suppressed.serialize(array.addItem());
            }
        }

        /// <summary>
        /// Appends to the list without clearing it, so reading into the same config twice repeats
        /// entries.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            JsonSerializer.Array array = serializer.getJsonSerializerArray("suppress");
            for (int index = 0; index < array.size(); index++)
            {
                JsonSerializer item = array.getItem(index);
                mySuppressedChannels.Add(new ComponentKey(item.getString("channel", "")));
            }
        }
    }
}
