// Stand-in for the Parse backend and its client (Parse): a small working replacement kept in memory.
// Objects are stored per class name, users by name with their password; nothing connects anywhere.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        public static Dictionary<string, List<ParseObject>> stored = new Dictionary<string, List<ParseObject>>();

        public string ClassName;
        public Dictionary<string, object> fields = new Dictionary<string, object>();

        public ParseObject(string className) => ClassName = className;

        public object this[string key]
        {
            get => fields.TryGetValue(key, out object value) ? value : null;
            set => fields[key] = value;
        }

        public Task SaveAsync()
        {
            if (!stored.ContainsKey(ClassName))
            {
                stored[ClassName] = new List<ParseObject>();
            }
            // Each save stores a new copy of the fields, so saving one object twice gives two
            // entries, where the real SDK updates the same object.
            stored[ClassName].Add(new ParseObject(ClassName) { fields = new Dictionary<string, object>(fields) });
            return Task.CompletedTask;
        }

        public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);
    }

    public class ParseQuery<T> where T : ParseObject
    {
        public string ClassName;

        public ParseQuery(string className) => ClassName = className;

        public Task<T> FirstAsync()
        {
            if (ParseObject.stored.TryGetValue(ClassName, out List<ParseObject> objects) && objects.Count > 0)
            {
                // No constraints apply: the first saved object of the class comes back, and an
                // empty class fails with InvalidOperationException, where the real SDK throws a
                // ParseException.
                return Task.FromResult((T)objects[0]);
            }
            return Task.FromException<T>(new InvalidOperationException("No object of class " + ClassName));
        }
    }

    public class ParseUser : ParseObject
    {
        public static Dictionary<string, string> registered = new Dictionary<string, string>();

        public ParseUser() : base("_User")
        {
        }

        public string Username { get; set; }
        public string Password { get; set; }

        public Task SignUpAsync()
        {
            if (Username == null || registered.ContainsKey(Username))
            {
                return Task.FromException(new InvalidOperationException("Account already exists for this username."));
            }
            registered[Username] = Password;
            return Task.CompletedTask;
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            if (registered.TryGetValue(username, out string known) && known == password)
            {
                return Task.FromResult(new ParseUser { Username = username, Password = password });
            }
            return Task.FromException<ParseUser>(new InvalidOperationException("Invalid username/password."));
        }
    }

    public class ParseClient
    {
        public static Configuration CurrentConfiguration;

        public class Configuration
        {
            public string ApplicationID { get; set; }
            public string Key { get; set; }
            public string ServerURI { get; set; }
        }

        public static void Initialize(Configuration configuration) => CurrentConfiguration = configuration;
    }

    public interface IParsePlatform
    {
    }

    public class ParseUnityPlatform : IParsePlatform
    {
    }

    public static class ParseTargetPlatform
    {
        public static IParsePlatform CurrentPlatform { get; set; }
    }
}
