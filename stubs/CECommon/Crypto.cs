// Stand-in for the CECommon engine library (not served by any registry): reading and writing the batch and OCR files
// (JSON through Newtonsoft.Json) and deep copies.
using CECommon.Structures;
using CEImport;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CECommon
{
	/// <summary>
	/// Reads and writes the engine's files.
	/// </summary>
	public static class Crypto
	{
		/// <summary>
		/// Reads a batch file; relative paths in it are taken relative to the file's folder.
		/// </summary>
		public static T DeserializeDocProcess<T>(string path)
		{
			var result = JsonConvert.DeserializeObject<T>(File.ReadAllText(path), EngineJson.Settings);
			if (result is BaseDocumentProcess process)
			{
				string folder = Path.GetDirectoryName(Path.GetFullPath(path));
				process.SessionWorkingFolder = EngineJson.FullPath(folder, process.SessionWorkingFolder);
				process.StoredProjects.ForEach(p => p.ProjectPath = EngineJson.FullPath(folder, p.ProjectPath));
				foreach (var medium in process.AllDocumentsAllLevels.SelectMany(p => p.Media))
				{
					medium.FileName = EngineJson.FullPath(folder, medium.FileName);
					medium.OcrResultsExportFile = EngineJson.FullPath(folder, medium.OcrResultsExportFile);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads an OCR results file.
		/// </summary>
		public static List<OcrResult> DeserializeOcrResults(string path)
		{
			return JsonConvert.DeserializeObject<List<OcrResult>>(File.ReadAllText(path), EngineJson.Settings);
		}

		/// <summary>
		/// Writes an OCR results file.
		/// </summary>
		public static void SerializeOcrResults(string path, List<OcrResult> results, int processId)
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(results, EngineJson.Settings));
		}
	}

	/// <summary>
	/// Deep copies of engine objects.
	/// </summary>
	public static class ObjectCopier
	{
		/// <summary>
		/// Returns a deep copy of the object.
		/// </summary>
		public static T Clone<T>(T source)
		{
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, EngineJson.Settings), EngineJson.Settings);
		}
	}

	/// <summary>
	/// The JSON form of the engine's files: "$type" names a class only where a base class has several implementations,
	/// an interface or abstract member is read as the one class that implements it.
	/// </summary>
	internal class EngineJson : DefaultContractResolver, ISerializationBinder
	{
		internal static readonly JsonSerializerSettings Settings = new()
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ContractResolver = new EngineJson(),
			SerializationBinder = new EngineJson(),
			NullValueHandling = NullValueHandling.Ignore
		};

		private static readonly Type[] Types = typeof(EngineJson).Assembly.GetTypes();

		internal static string FullPath(string folder, string path)
		{
			return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(Path.Combine(folder, path));
		}

		public override JsonContract ResolveContract(Type type)
		{
			if (type.IsAbstract && type.Assembly == typeof(EngineJson).Assembly)
			{
				var implementations = Types.Where(p => !p.IsAbstract && type.IsAssignableFrom(p)).ToList();
				if (implementations.Count == 1)
				{
					return base.ResolveContract(implementations[0]);
				}
			}
			return base.ResolveContract(type);
		}

		public Type BindToType(string assemblyName, string typeName)
		{
			return Types.First(p => p.Name == typeName || p.FullName == typeName);
		}

		public void BindToName(Type serializedType, out string assemblyName, out string typeName)
		{
			assemblyName = null;
			typeName = serializedType.Name;
		}
	}
}
