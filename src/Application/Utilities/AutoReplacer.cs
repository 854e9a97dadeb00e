/*
 * Collects placeholder keys with text values and substitutes them into strings. Entries come from
 * With(key, value) or from With<T>(obj), which walks an object's public non-indexer properties and
 * stores each leaf value under a key built from the property path by the key generator. Keys are
 * computed when an object is added, so WithKeyGenerator must be called before the With<T> calls it
 * should affect. Copy forks the table, so later additions to either instance stay separate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleRio.Application.Utilities
{
    [Binding(typeof(IAutoReplacer))]
    public class AutoReplacer : IAutoReplacer
    {
        private Func<IEnumerable<PropertyInfo>, PropertyInfo, string> _keyGenerator = DefaultKeyGenerator;
        /// <summary>
        /// Both With overloads add to this table and Replace reads it; entries are only ever added,
        /// and a repeated key throws.
        /// </summary>
        private readonly Dictionary<string, string> _valuesToReplace = new();

        public AutoReplacer()
        {
        }

        private AutoReplacer(Func<IEnumerable<PropertyInfo>, PropertyInfo, string> keyGenerator,
            Dictionary<string, string> valuesToReplace)
        {
            _keyGenerator = keyGenerator;
            _valuesToReplace = valuesToReplace;
        }

        public AutoReplacer WithKeyGenerator(Func<IEnumerable<PropertyInfo>, PropertyInfo, string> keyGenerator)
        {
            _keyGenerator = keyGenerator ?? throw new NullReferenceException(nameof(keyGenerator));
            return this;
        }

        public AutoReplacer With(string key, string value)
        {
            // A null key already fails here in ContainsKey with ArgumentNullException, while a
            // null value is rejected on the Add line.
            if (_valuesToReplace.ContainsKey(key))
            {
                throw new InvalidOperationException($"The key '{key}' is used twice.");
            }

            _valuesToReplace.Add(key ?? throw new NullReferenceException(nameof(key)), value ?? throw new NullReferenceException(nameof(value)));
            return this;
        }

        public AutoReplacer With<T>(T obj) where T : class
        {
            if (obj.IsNotNull())
            {
                GetPropertiesFromObjectRecursive(obj!, null, null);
            }

            return this;
        }

        public AutoReplacer Copy()
        {
            // The dictionary is copied, so With calls on the copy leave this instance's table
            // unchanged.
            return new AutoReplacer(_keyGenerator, new Dictionary<string, string>(_valuesToReplace));
        }

        public string Replace(string content)
        {
            // Entries are applied one after another in dictionary enumeration order, each on the
            // previous result, so a value that contains another key's text is substituted as well.
            foreach (var valueToReplace in _valuesToReplace)
            {
                content = content.Replace(valueToReplace.Key, valueToReplace.Value);
            }

            return content;
        }

        private void GetPropertiesFromObjectRecursive(object obj, IEnumerable<PropertyInfo> parents, IEnumerable<object> owners)
        {
            parents ??= new List<PropertyInfo>();
            // owners is the chain from the root object down to obj, which stops reference cycles
            // such as a child that points back to its parent.
            owners = (owners ?? Enumerable.Empty<object>()).Append(obj).ToList();

            // Indexers take an argument to read, so they give no key.
            var objectProperties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(i => i.GetIndexParameters().Length == 0).ToList();
            foreach (var objectProperty in objectProperties)
            {
                var replaceKey = _keyGenerator.Invoke(parents, objectProperty);

                // Non-string classes are walked, not stored: a List<T> property adds keys for its
                // Capacity and Count, because its indexer is skipped.
                if (objectProperty.PropertyType.IsClass && objectProperty.PropertyType != typeof(string))
                {
                    var newObj = objectProperty.GetValue(obj);
                    // A null object, or one that already owns this property further up, adds no keys.
                    if (newObj != null && !owners.Any(i => ReferenceEquals(i, newObj)))
                    {
                        GetPropertiesFromObjectRecursive(newObj, parents.ToList().Append(objectProperty), owners);
                    }
                }
                else
                {
                    // A null value is replaced with an empty text.
                    var replaceValue = objectProperty.GetValue(obj)?.ToString() ?? string.Empty;

                    // Two property paths that the generator maps to one key, or a key already
                    // added by With(key, value), throw here.
                    if (_valuesToReplace.ContainsKey(replaceKey))
                    {
                        throw new InvalidOperationException($"The key '{replaceKey}' is used twice. Offending type: {obj.GetType()}");
                    }

                    _valuesToReplace.Add(replaceKey, replaceValue);
                }
            }
        }

        private static string DefaultKeyGenerator(IEnumerable<PropertyInfo> parents, PropertyInfo propertyInfo)
        {
            var parentObjects = parents.Any()
                ? $"{string.Join('.', parents.Select(i => i.Name.FirstCharacterToLower()))}."
                : string.Empty;

            // Parent names are joined with dots and followed by a dot, then the property name, all
            // after a "$": parents Customer and property Name give $Customer.Name, with each
            // segment passed through FirstCharacterToLower.
            return $"${parentObjects}{propertyInfo.Name.FirstCharacterToLower()}";
        }
    }
}
