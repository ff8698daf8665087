/*
 * A Json.NET converter for MelbevoPlatform values, used only when CanConvert matches that exact
 * type. Null passes through in both directions. Any other non-string token, or a value of the
 * wrong type, raises JsonSerializationException naming the token or type.
 */
using System;
using ELBELIA.Alta.Properties;
using Newtonsoft.Json;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Writes a MelbevoPlatform as its ToString text and reads a string back through the
    /// MelbevoPlatform(string) constructor.
    /// </summary>
    public class MelbevoPlatformConverter : JsonConverter
    {
        private MelbevoPlatform _platform;

        /// <summary>
        /// Reading both static fields runs MelbevoPlatform's static initializers before this
        /// converter is used.
        /// </summary>
        public MelbevoPlatformConverter()
        {
            _platform = MelbevoPlatform.MelbevoNoteTaking; //reference it garbage :(
            _platform = MelbevoPlatform.MelbevoStandard; //reference it garbage :(
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }


            // Only a MelbevoPlatform or a subclass of it is accepted; anything else is an error
            // and is not written as text.
            if (!(value is MelbevoPlatform))
            {
                throw new JsonSerializationException(string.Format(
                    Resource.MelbevoPlatformConverter_WriteJson_Expected__0__object_value,
                    typeof (MelbevoPlatform).Name));
            }

            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            // A JSON null token reads back as null.
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException(string.Format(
                    Resource.MelbevoPlatformConverter_ReadJson_Unexpected_token_or_value_when_parsing_version__Token___0___Value___1_,
                    reader.TokenType, reader.Value));
            }

            // Any failure in the constructor is wrapped, so the caller gets a
            // JsonSerializationException that carries the original text and the inner exception.
            try
            {
                return new MelbevoPlatform((string) reader.Value);
            }
            catch (Exception ex)
            {
                throw new JsonSerializationException(
                    string.Format(Resource.MelbevoPlatformConverter_ReadJson_Error_parsing__0__string___1_,
                                  typeof (MelbevoPlatform).Name, reader.Value), ex);
            }
        }

        /// <summary>
        /// The type must match exactly, so this converter is not chosen for subclasses.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof (MelbevoPlatform));
        }
    }
}
