/*
 * Two lookup tables nested in ViewModel. Resources maps keys to strings. Entries added locally
 * win; otherwise it asks a ResourceManager for the key under a prefix taken from a type. If the
 * resource is missing, it returns the lookup path itself, so the path shows where text is absent.
 * Visibility maps keys to flags and reads any key never set as visible.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace TalreTec.Mvvm.ViewModels
{
	public partial class ViewModel
	{
		public class Resources :
			IEnumerable<KeyValuePair<string, string>>
		{
			/// <summary>
			/// Turns null into an empty string and dots and plus signs (nested types) into
			/// underscores, e.g. "Views.Main+Inner" becomes "Views_Main_Inner".
			/// </summary>
			private string Normalize(string source) =>
				(source ?? string.Empty)
					.Replace(".", "_")
					.Replace("+", "_");

			public Resources(ResourceManager resourceManager, string prefix = null)
			{
				_resources = new Dictionary<string, string>();
				ResourceManager = resourceManager;
				_prefix = Normalize(prefix);
			}

			public Resources(object instance)
				: this(GetInstanceType(instance))
			{ }

			private static System.Type GetInstanceType(object instance)
			{
				var type = instance.GetType();
				// A type whose full name contains "DataBounded" is replaced by its base type, so
				// the prefix and resources come from that base type.
				if (type.FullName.Contains("DataBounded"))
					type = type.GetTypeInfo().BaseType;

				return type;
			}

			/// <summary>
			/// The prefix is the type's full name without its leading assembly name. Type
			/// "App.ViewModels.Main" in assembly "App" gives "ViewModels.Main", normalized to
			/// "ViewModels_Main". A type outside such a namespace keeps its full name.
			/// </summary>
			public Resources(System.Type type)
				: this(
					GetResourceManagerFor(type),
					type.FullName.StartsWith(type.GetTypeInfo().Assembly.GetName().Name + ".")
						? type.FullName.Substring(type.GetTypeInfo().Assembly.GetName().Name.Length + 1)
						: type.FullName)
			{
				_resources = new Dictionary<string, string>();
			}

			private static ResourceManager GetResourceManagerFor(System.Type type)
			{
				var assembly = type.GetTypeInfo().Assembly;

				// Resources are read from the Properties.Resources base name in the type's own
				// assembly.
				return new ResourceManager(
					$"{assembly.GetName().Name}.Properties.Resources",
					assembly);
			}

			public ResourceManager ResourceManager { get; set; }

			public string this[string key]
			{
				get
				{
					// The path is normalized after joining, so the separating dot becomes an
					// underscore too: prefix "ViewModels_Main" and key "Title" give
					// "ViewModels_Main_Title".
					var path = Normalize(string.IsNullOrEmpty(_prefix) ? key : $"{_prefix}.{key}");

					// Local entries are matched on the raw key, not the path; only without one is
					// the ResourceManager asked.
					if (!_resources.TryGetValue(key, out var value))
						value = ResourceManager.GetString(path);

					return value ?? path;
				}
			}

			public void Add(string key, string value)
			{
				// Removing first lets Add overwrite an existing key instead of throwing.
				_resources.Remove(key);
				_resources.Add(key, value);
			}

			public IEnumerator<KeyValuePair<string, string>> GetEnumerator() =>
				_resources.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() =>
				_resources.GetEnumerator();

			private readonly IDictionary<string, string> _resources;
			private readonly string _prefix;
		}

		public class Visibility :
			IEnumerable<KeyValuePair<string, bool>>
		{
			public Visibility()
			{
				_adapted = new Dictionary<string, bool>();
			}

			public bool this[string key]
			{
				get
				{
					// Keys never set read as true, so everything is visible unless hidden
					// explicitly.
					if (!_adapted.TryGetValue(key, out var value))
						value = true;

					return value;
				}
				set { Add(key, value); }
			}

			public void Add(string key, bool value)
			{
				_adapted.Remove(key);
				_adapted.Add(key, value);
			}

			#region IEnumerable<KeyValuePair<string, bool>> members

			public IEnumerator<KeyValuePair<string, bool>> GetEnumerator() =>
				_adapted.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() =>
				_adapted.GetEnumerator();

			#endregion IEnumerable<KeyValuePair<string, bool>> members

			IDictionary<string, bool> _adapted;
		}
	}
}
