using System;

namespace Janus.SimplSharp.Attributes
{
    /// <summary>
    /// The name a driver is shown under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }
    }
}
