// Stand-in for the Google.Cloud.Firestore client library, which NuGet does not serve here.
// Only the members fenteTo calls. A document is the JSON file {projectId}/{path}.json under the
// working directory; maps read as Dictionary<string, object>, lists as List<object> and whole
// numbers as long, as the real client gives them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Google.Cloud.Firestore
{
    public class FirestoreDb
    {
        string projectId;

        /// <summary>
        /// Only stores the id; the real Create also looks up credentials and connects to Firestore.
        /// </summary>
        public static FirestoreDb Create(string projectId)
        {
            return new FirestoreDb { projectId = projectId };
        }

        public DocumentReference Document(string path)
        {
            return new DocumentReference(Path.Combine(projectId, path + ".json"));
        }
    }

    public class DocumentReference
    {
        string file;

        internal DocumentReference(string file)
        {
            this.file = file;
        }

        public async Task<DocumentSnapshot> GetSnapshotAsync()
        {
            if (File.Exists(file) == false) return new DocumentSnapshot(null);
            using (var document = JsonDocument.Parse(await File.ReadAllTextAsync(file)))
            {
                return new DocumentSnapshot((Dictionary<string, object>)ToValue(document.RootElement));
            }
        }

        static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToValue(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToValue).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }

    public class DocumentSnapshot
    {
        Dictionary<string, object> fields;

        internal DocumentSnapshot(Dictionary<string, object> fields)
        {
            this.fields = fields;
        }

        public bool Exists { get => fields != null; }

        public bool ContainsField(string path)
        {
            return fields.ContainsKey(path);
        }

        /// <summary>
        /// Plain cast: T must match the stored type exactly and dots are not nested paths; the real
        /// client converts types and follows dotted paths.
        /// </summary>
        public T GetValue<T>(string path)
        {
            return (T)fields[path];
        }

        public Dictionary<string, object> ToDictionary()
        {
            return fields;
        }
    }
}
