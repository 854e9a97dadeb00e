using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalleRio.Application.Utilities
{
    /// <summary>
    /// Replaces keys such as `$path.to.property` in a text with the values gathered from objects
    /// and explicit pairs.
    /// </summary>
    public interface IAutoReplacer
    {
        AutoReplacer WithKeyGenerator(Func<IEnumerable<PropertyInfo>, PropertyInfo, string> keyGenerator);

        AutoReplacer With(string key, string value);

        AutoReplacer With<T>(T obj) where T : class;

        AutoReplacer Copy();

        string Replace(string content);
    }
}
