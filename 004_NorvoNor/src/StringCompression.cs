/*
 * Extension methods that turn a string into GZip-compressed Base64 text and back. A helper also
 * builds JSON settings whose resolver looks at non-public members.
 */
namespace NorvoNor
{
	using System.IO;
	using System.Text;
	using System.IO.Compression;
	using System;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;
	using System.Reflection;
	public static class StringCompression
    {
		public static string Zip(this string str)
		{
			var bytes = Encoding.UTF8.GetBytes(str);

			using (var msi = new MemoryStream(bytes))
			using (var mso = new MemoryStream())
			{
				// The GZip stream must be disposed before ToArray, because disposing it writes out
				// the final compressed block; reading mso earlier would give cut-off data.
				using (var gs = new GZipStream(mso, CompressionMode.Compress))
				{
					msi.CopyTo(gs);
				}

				return Convert.ToBase64String(mso.ToArray());
			}
		}

		public static string Unzip(this string str)
		{
			// The input must be Base64 of GZip data, or FromBase64String or the GZip stream
			// throws.
			var bytes = Convert.FromBase64String(str);

			using (var msi = new MemoryStream(bytes))
			using (var mso = new MemoryStream())
			{
				using (var gs = new GZipStream(msi, CompressionMode.Decompress))
				{
					gs.CopyTo(mso);
				}

				return Encoding.UTF8.GetString(mso.ToArray());
			}
		}

		public static JsonSerializerSettings PrivateMembersSerializer()
		{
			JsonSerializerSettings oSettings = new JsonSerializerSettings();
			Newtonsoft.Json.Serialization.DefaultContractResolver resolver = new Newtonsoft.Json.Serialization.DefaultContractResolver();
			// NonPublic is added to the default search flags, so the resolver also picks up
			// private members.
			resolver.DefaultMembersSearchFlags |= BindingFlags.NonPublic;
			oSettings.ContractResolver = resolver;

			return oSettings;
		}
	}
}
