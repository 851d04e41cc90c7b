using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using VisuPress.Logging;

namespace VisuPress.Serializing
{
    /// <summary>
    /// JSON serialization of the program's objects, as text and as files (UTF-8, optionally
    /// GZip-compressed). With the data contract serializer (the program's choice) only
    /// [DataMember] fields and properties are written under their data member names, objects are
    /// created without running constructors or field initializers, and the
    /// [OnSerializing]/[OnDeserialized] callbacks run; otherwise Json.NET serializes the public
    /// members.
    /// </summary>
    public static class CustomSerializer
    {
        #region Text

        /// <summary>
        /// Returns the JSON text of <paramref name="value"/>. Throws if it can not be serialized.
        /// </summary>
        /// <param name="value">Object to serialize.</param>
        /// <param name="bUseDataContractSerializer">True for the data contract serializer, false for Json.NET.</param>
        public static Task<string> SerializeJson<T>(T value, bool bUseDataContractSerializer = true)
        {
            return Task.Run(() => Encoding.UTF8.GetString(Serialize(value, bUseDataContractSerializer)));
        }

        /// <summary>
        /// Returns the object of the JSON text (default for null or empty text). Throws if the
        /// text can not be read.
        /// </summary>
        /// <param name="json">JSON text.</param>
        /// <param name="bUseDataContractSerializer">True for the data contract serializer, false for Json.NET.</param>
        public static Task<T> DeserializeJson<T>(string json, bool bUseDataContractSerializer = true)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(json))
                    return default(T);
                return Deserialize<T>(Encoding.UTF8.GetBytes(json), bUseDataContractSerializer);
            });
        }

        #endregion Text

        #region Files

        /// <summary>
        /// Writes <paramref name="value"/> as JSON to the file (replacing it; the folder is
        /// created). Returns false, after logging, if it fails, or throws with
        /// <paramref name="bThrowOnError"/>.
        /// </summary>
        /// <param name="value">Object to write.</param>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="bCompress">GZip-compress the file.</param>
        /// <param name="bThrowOnError">Throw instead of returning false.</param>
        /// <param name="bUseDataContractSerializer">True for the data contract serializer, false for Json.NET.</param>
        public static async Task<bool> SaveToFile<T>(T value, string filePath, bool bCompress = false, bool bThrowOnError = false, bool bUseDataContractSerializer = true)
        {
            try
            {
                await Task.Run(() =>
                {
                    byte[] arrJson = Serialize(value, bUseDataContractSerializer);
                    string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    Directory.CreateDirectory(folder);
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        if (bCompress)
                        {
                            using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
                            {
                                gz.Write(arrJson, 0, arrJson.Length);
                            }
                        }
                        else
                        {
                            fs.Write(arrJson, 0, arrJson.Length);
                        }
                    }
                });
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CustomSerializer.SaveToFile(" + filePath + ") failed!", ex);
                if (bThrowOnError)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// Reads an object from a JSON file. Returns default if the file is missing, and, after
        /// logging, if it can not be read; with <paramref name="bThrowOnError"/> both throw.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="bCompressed">The file is GZip-compressed.</param>
        /// <param name="bThrowOnError">Throw instead of returning default.</param>
        /// <param name="bUseDataContractSerializer">True for the data contract serializer, false for Json.NET.</param>
        public static async Task<T> LoadFromFile<T>(string filePath, bool bCompressed = false, bool bThrowOnError = false, bool bUseDataContractSerializer = true)
        {
            if (!bThrowOnError && !File.Exists(filePath))
                return default(T);

            try
            {
                return await Task.Run(() =>
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (bCompressed)
                        {
                            using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                            {
                                gz.CopyTo(ms);
                            }
                        }
                        else
                        {
                            fs.CopyTo(ms);
                        }
                        return Deserialize<T>(ms.ToArray(), bUseDataContractSerializer);
                    }
                });
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CustomSerializer.LoadFromFile(" + filePath + ") failed!", ex);
                if (bThrowOnError)
                    throw;
                return default(T);
            }
        }

        #endregion Files

        #region Serializers

        private static byte[] Serialize<T>(T value, bool bUseDataContractSerializer)
        {
            if (!bUseDataContractSerializer)
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

            // The runtime type is serialized, so derived types need no known-type declaration.
            Type type = (value == null) ? typeof(T) : value.GetType();
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(type).WriteObject(ms, value);
                return ms.ToArray();
            }
        }

        private static T Deserialize<T>(byte[] arrJson, bool bUseDataContractSerializer)
        {
            // A UTF-8 byte order mark written by other tools is skipped.
            int offset = (arrJson.Length >= 3 && arrJson[0] == 0xEF && arrJson[1] == 0xBB && arrJson[2] == 0xBF) ? 3 : 0;
            if (!bUseDataContractSerializer)
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(arrJson, offset, arrJson.Length - offset));

            using (MemoryStream ms = new MemoryStream(arrJson, offset, arrJson.Length - offset))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        #endregion Serializers
    }
}
