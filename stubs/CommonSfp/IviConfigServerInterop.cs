// Stand-in for the IVI configuration server interop, kept in memory: a logical name's session
// holds data components by name.
using System;
using System.Collections.Generic;

namespace Ivi.ConfigServer.Interop
{
    public class IviLogicalName
    {
        public IviSession Session { get; set; }
    }

    public class IviSession
    {
        private readonly IviDataComponentCollection mDataComponents = new IviDataComponentCollection();

        public IviDataComponentCollection DataComponents => mDataComponents;
    }

    public interface IviDataComponent
    {
        string Name { get; set; }
        string Description { get; set; }
        string Type { get; }
    }

    public interface IviString : IviDataComponent
    {
        string Value { get; set; }
    }

    public class IviStringClass : IviString
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type => "String";
        public string Value { get; set; }
    }

    public class IviDataComponentCollection
    {
        private readonly List<IviDataComponent> mItems = new List<IviDataComponent>();

        public IviDataComponent this[string name]
        {
            get
            {
                var item = mItems.Find(c => c.Name == name);
                if (item == null) throw new ArgumentException("No data component named " + name);
                return item;
            }
        }

        public void Add(IviDataComponent component)
        {
            mItems.Add(component);
        }

        public void Remove(string name)
        {
            mItems.Remove(this[name]);
        }
    }
}
