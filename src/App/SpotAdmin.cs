/*
 * Declares contracts for linking dots to spots and entities, for reading string and resource
 * properties, and for a resource database of named properties and resources. Many database and
 * node members come in pairs that address an entry either by int index or by string key. Lookups
 * hand back IPropertyNode or IPropertyCollection values, and collections can be combined with set
 * operations. Change notification runs through paired Subscribe and Unsubscribe methods that take
 * the delegate types declared alongside. The Steamworks block holds an enum and two structs with
 * fixed field order and packing.
 */
using System;
using System.Collections;
using System.IO;
using ni.db.resources;

using Spot = ni.game.based.Spot;
using Dot = ni.game.spots.Dot;
using Str = ni.utils.str.Str;

namespace App
{
    /// <summary>
    /// Most members take a Dot as the argument they act on. Spots are reached either as a whole
    /// list from GetSpots or one at a time through FindSpot.
    /// </summary>
    public interface IDotSpotController
    {
        /// <summary>
        /// global:: starts name lookup at the root namespace, so a Collections namespace nested
        /// under App cannot capture this name.
        /// </summary>
        global::Collections.ItemList<Spot> GetSpots();
        void Refresh();
        void AddDot(Dot dot);
        Spot FindSpot(Dot dot);
        void updateSpotForDotColor(Dot dot);
        int GetDotIndex(Dot dot);
        /// <summary>
        /// Overloads take an Core.Entity or a Core.Entity; they are distinct types despite
        /// the shared name.
        /// </summary>
        void AttachDot(global::Core.Entity entity, Dot dot);
        /// <summary>
        /// Takes the same parameters as AttachDot, so callers tell the two apart only by name.
        /// </summary>
        void AttachDotToEntity(global::Core.Entity entity, Dot dot);
        /// <summary>
        /// Takes entity, spot, dot in that order, while CreateSpotLink takes entity, dot, spot;
        /// moving a call from one to the other means swapping the last two arguments.
        /// </summary>
        void LinkSpotDot(global::Core.Entity entity, Spot spot, Dot dot);
        void RemoveDot(Dot dot);
        /// <summary>
        /// Returns the parameterless void ActionHandler delegate declared in App.Processing below,
        /// spelled with its full path because that namespace is not imported in this block.
        /// </summary>
        global::App.Processing.ActionHandler CreateSpotLink(global::Core.Entity entity, Dot dot, Spot spot);
    }
    /// <summary>
    /// Keys here are the Str type, while Resolve takes and returns a plain string, so the two kinds
    /// of text are not the same type.
    /// </summary>
    public interface IPropertyStore
    {
        bool IsReady();
        void SetKey(Str key);
        ResourceGroup GetValue();
        string GetString(Str key);
        string Resolve(string text);
        void Reset();
        bool HasKey(Str key);
    }
}
namespace App.Processing
{
    /// <summary>
    /// Values are addressed by name only: an untyped GetValue and SetValue pair, plus typed readers
    /// for text, int, double, date and stream.
    /// </summary>
    public interface IResourceStore
    {
        object GetValue(string name);
        void SetValue(string name, object value);
        string GetText(string name);
        int GetInt(string name);
        Stream OpenStream(string name);
        double GetDouble(string name);
        DateTime GetDate(string name);
        void Reset();
        void Flush();
    }
    /// <summary>
    /// Many operations are overloaded on int index versus string key. C# picks the overload from
    /// the compile-time type of the second argument, so SetProperty("hp", 3, v) selects the index
    /// form and SetProperty("hp", "3", v) selects the key form.
    /// </summary>
    public interface IResourceDatabase
    {
        /// <summary>
        /// AddProperty also has a form without PropTypeFlags. AddProperties applies one shared
        /// PropType to a whole array of names and returns nothing, so it yields no int per name as
        /// the single-name calls do.
        /// </summary>
        int AddProperty(string name, PropType type);
        int AddProperty(string name, PropType type, PropTypeFlags flags);
        void AddProperties(string[] names, PropType type);
        int AddResource(string name, string key);
        int AddResource(string name, string key, ResourceTypeFlags flags);
        void SetResourceAlias(string name, string alias);
        string GetResourceName(string key);
        ResourceTypeFlags GetResourceFlags(string name);
        void RemoveResource(int index);
        IPropertyNode GetProperty(string name);
        IPropertyNode FindProperty(string name);
        IPropertyNode GetResource(string name);
        IPropertyNode GetResourceAt(int index);
        /// <summary>
        /// SetProperty, SetPropertyValue and AddPropertyValue share the shape name, index or key,
        /// value; the Entry variants add a second object argument, extra. Because both are typed
        /// object, the compiler does not check them against the property's PropType.
        /// </summary>
        IPropertyCollection SetProperty(string name, int index, object value);
        IPropertyCollection SetProperty(string name, string key, object value);
        IPropertyCollection SetPropertyValue(string name, int index, object value);
        IPropertyCollection SetPropertyValue(string name, string key, object value);
        IPropertyCollection AddPropertyValue(string name, int index, object value);
        IPropertyCollection AddPropertyValue(string name, string key, object value);
        IPropertyCollection SetPropertyEntry(string name, int index, object value, object extra);
        IPropertyCollection SetPropertyEntry(string name, string key, object value, object extra);
        IPropertyCollection SetPropertyEntryValue(string name, int index, object value, object extra);
        IPropertyCollection SetPropertyEntryValue(string name, string key, object value, object extra);
        IPropertyCollection AddPropertyEntry(string name, int index, object value, object extra);
        IPropertyCollection AddPropertyEntry(string name, string key, object value, object extra);
        IPropertyCollection GetPropertyEntry(string name, int index);
        IPropertyCollection ExtractProperty(string name, string key);
        IPropertyCollection GetPropertyValue(string name, int index);
        /// <summary>
        /// The ByName forms take a string key where the plain forms take an int index, except that
        /// both GetPropertyCollection forms take only a name.
        /// </summary>
        IPropertyCollection GetPropertyValueByName(string name, string key);
        IPropertyCollection ExtractPropertyValue(string name, int index);
        IPropertyCollection ExtractPropertyValueByName(string name, string key);
        IPropertyCollection GetPropertyCollection(string name);
        IPropertyCollection GetPropertyCollectionByName(string name);
        IPropertyCollection GetProperties();
        IPropertyNode SetResource(string name, int index, object value);
        IPropertyNode SetResource(string name, string key, object value);
        int GetResourceIndex(string name);
        string GetResourceNameAt(int index);
        PropTypeFlags GetPropertyFlags(int index);
        PropType GetPropertyType(int index);
        PropType GetPropertyTypeByName(string name);
        void SetResourceIndex(string name, int index);
        void SetPropertyIndex(string name, int index);
        bool IsLoaded();
        bool ContainsAll(string[] names);
        bool ContainsAny(string[] names);
        void RegisterResource(string name, int index, string key, int first, int second);
        void SetResourceName(int index, string name);
        void SetResourceNames(int index, string name, string key);
        string GetResourceDisplayName(int index);
        /// <summary>
        /// Each Subscribe method on this interface has an Unsubscribe counterpart taking the same
        /// ResourceEventHandler delegate type.
        /// </summary>
        void SubscribeResourceChanged(ResourceEventHandler handler);
        void UnsubscribeResourceChanged(ResourceEventHandler handler);
        void SubscribeResourceLoaded(ResourceEventHandler handler);
        void UnsubscribeResourceLoaded(ResourceEventHandler handler);
    }
    /// <summary>
    /// A node is read and written either by child name or by int position, through paired members
    /// such as GetText and GetTextAt. Attach and Detach link child nodes, and the Select methods
    /// return IPropertyCollection results.
    /// </summary>
    public interface IPropertyNode
    {
        int GetCount();
        string GetName();
        int GetIndex();
        string GetPath();
        void SetName(string name);
        /// <summary>
        /// IEnumerableCounted has GetIterator rather than GetEnumerator, so the result cannot go
        /// straight into a foreach loop.
        /// </summary>
        IEnumerableCounted GetEnumerable();
        void SetValue(string name, object value);
        void SetValueAt(int index, object value);
        void Remove(string name);
        void RemoveAt(int index);
        void Attach(string name, IPropertyNode child);
        void AttachAt(int index, IPropertyNode child);
        void Detach(string name, IPropertyNode child);
        void DetachAt(int index, IPropertyNode child);
        object GetValueAt(int index);
        object GetValue(string name);
        string GetText(string name);
        string GetTextAt(int index);
        int GetInt(string name);
        int GetIntAt(int index);
        DateTime GetDate(string name);
        DateTime GetDateAt(int index);
        double GetDouble(string name);
        double GetDoubleAt(int index);
        Stream OpenStream(string name);
        Stream OpenStreamAt(int index);
        IPropertyNode GetChild(string name);
        IPropertyNode GetChildAt(int index);
        string GetLabel(string name);
        string GetLabelAt(int index);
        IPropertyCollection SelectSet(string name, string key);
        IPropertyCollection SelectSet(string name, int index);
        IPropertyCollection SelectSubset(string name, string key);
        IPropertyCollection SelectSubset(string name, int index);
        IPropertyCollection SelectRange(string name, string key);
        IPropertyCollection SelectRange(string name, int index);
        IPropertyCollection SelectFiltered(string name, string key);
        IPropertyCollection SelectFiltered(string name, int index);
        IPropertyCollection SelectOrdered(string name, string key);
        IPropertyCollection SelectOrdered(string name, int index);
        IPropertyCollection SelectGrouped(string name, string key);
        IPropertyCollection SelectGrouped(string name, int index);
        /// <summary>
        /// Returns a non-generic ArrayList, so items come back as object and need casts.
        /// </summary>
        ArrayList ToList();
        bool Contains(string name);
        bool ContainsIndex(int index);
        bool HasChild(string name, IPropertyNode child);
        bool HasChild(int index, IPropertyNode child);
        void Clear();
        void Reset();
        void Commit();
        IPropertyCollection GetCollection();
        IPropertyCollection GetCollectionCopy();
    }
    /// <summary>
    /// Because it extends IDisposable and IEnumerable, a collection can be held in a using block
    /// and iterated with foreach; GetCount and GetItem give indexed access alongside that.
    /// </summary>
    public interface IPropertyCollection : IDisposable, IEnumerable
    {
        void SetEnabled(bool enabled);
        int GetCount();
        IPropertyNode GetItem(int index);
        ICollection GetItems();
        int IndexOf(IPropertyNode node);
        int IndexOfKey(int key);
        string GetName();
        int[] GetIndices();
        int[] GetValues();
        bool IsReadOnly();
        /// <summary>
        /// Each set operation returns an IPropertyCollection built from this collection and other,
        /// which is itself disposable.
        /// </summary>
        IPropertyCollection Union(IPropertyCollection other);
        IPropertyCollection Intersect(IPropertyCollection other);
        IPropertyCollection Except(IPropertyCollection other);
        bool ContainsKey(string key);
        bool ContainsIndex(int index);
        bool ContainsName(string name);
        bool HasIndex(int index);
        bool HasKey(string key);
        string GetTextAt(int index, string name);
        string GetTextAt(int index, int column);
        bool MatchesAt(int index, string name);
        bool MatchesAt(int index, int column);
        void AddKey(string key);
        void SetFlag(string key, bool value);
        /// <summary>
        /// SetFlags applies one bool to the whole index array, while SetFlagValues takes a separate
        /// bool array beside the index array.
        /// </summary>
        void SetFlags(int[] indices, bool value);
        void SetFlagValues(int[] indices, bool[] values);
        void Flush();
        /// <summary>
        /// Changed and Removed take PropValueHandler with ResourceEventArgs, but Added takes
        /// ChildEventHandler with ResourceChangedEventArgs, so one handler method fits all three
        /// only if its parameter accepts both argument types.
        /// </summary>
        void SubscribeChanged(PropValueHandler handler);
        void UnsubscribeChanged(PropValueHandler handler);
        void SubscribeRemoved(PropValueHandler handler);
        void UnsubscribeRemoved(PropValueHandler handler);
        void SubscribeAdded(ChildEventHandler handler);
        void UnsubscribeAdded(ChildEventHandler handler);
    }
    /// <summary>
    /// PropertyEventHandler and ResourceEventHandler have the same signature but are distinct
    /// delegate types. An instance of one cannot be assigned to the other without wrapping, for
    /// example new ResourceEventHandler(h.Invoke).
    /// </summary>
    public delegate void PropertyEventHandler(object sender, ResourceUpdateArgs e);
    public delegate void ChildEventHandler(object sender, ResourceChangedEventArgs e);
    public delegate void ResourceEventHandler(object sender, ResourceUpdateArgs e);
    public delegate void ProgressHandler(float progress);
    public delegate bool ConditionCheck();
    /// <summary>
    /// Being internal, it can be implemented and called only inside this assembly. Both methods
    /// produce a WorkNodes.IndexKey, one from a given object and one with no input.
    /// </summary>
    internal interface IValueFactory
    {
        global::WorkNodes.IndexKey CreateValue(object value);
        global::WorkNodes.IndexKey CreateDefault();
    }
    /// <summary>
    /// Exposes a count and an IEnumerator through methods without implementing IEnumerable, so LINQ
    /// and foreach need an adapter over GetIterator.
    /// </summary>
    public interface IEnumerableCounted
    {
        int GetCount();
        IEnumerator GetIterator();
    }
    public interface IPropertyDescriptor
    {
        string GetName();
        int GetSize();
        PropType GetPropType();
        object GetDefaultValue();
    }
    /// <summary>
    /// PropChangeHandler and PropListHandler use the standard object-and-EventArgs shape, while
    /// PropValueHandler narrows the argument to ResourceEventArgs.
    /// </summary>
    public delegate void PropChangeHandler(object sender, EventArgs e);
    public delegate void PropValueHandler(object sender, ResourceEventArgs e);
    public delegate void PropListHandler(object sender, EventArgs e);
    public delegate void ErrorHandler(Exception exception);
    public delegate void ActionHandler();
    public delegate int CountProvider();
}
namespace Events
{
    /// <summary>
    /// Neither interface declares a mutator. IIndexedCollection gives position access and
    /// membership, and IIndexedMap gives a key and a value at each position plus lookup by key.
    /// </summary>
    public interface IIndexedCollection<TItem>
    {
        TItem GetItem(int index);
        bool Contains(TItem item);
        int GetCount();
    }
    public interface IIndexedMap<TKey, TValue>
    {
        TKey GetKey(int index);
        TValue GetValueByKey(TKey key);
        TValue GetItem(int index);
        bool ContainsKey(TKey key);
        int GetCount();
    }
}
namespace Steamworks
{
    /// <summary>
    /// Members take the implicit values 0 to 3 in declaration order, so AudioPlayback_Undefined is
    /// 0 and equals default(AudioPlayback_Status). Inserting or reordering members shifts these
    /// numbers.
    /// </summary>
    public enum AudioPlayback_Status
    {
        AudioPlayback_Undefined,
        AudioPlayback_Playing,
        AudioPlayback_Paused,
        AudioPlayback_Idle
    }

    /// <summary>
    /// Sequential layout with Pack = 8 keeps declaration order. In a 64-bit process, m_hSteamUser
    /// sits at offset 0, m_iCallback at 4, the pointer-sized m_pubParam at 8 and m_cubParam at 16,
    /// giving 24 bytes after tail padding. In a 32-bit process the offsets are 0, 4, 8 and 12, for
    /// 16 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct CallbackMsg_t
    {
        public int m_hSteamUser;
        public int m_iCallback;
        public nint m_pubParam;
        public int m_cubParam;
    }
    /// <summary>
    /// Pack = 1 with two byte fields gives a 2-byte struct, with bState at offset 0, bActive at 1
    /// and no padding. Both fields are byte rather than bool, so each holds a raw value from 0 to
    /// 255.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct ControllerDigitalActionData_t
    {
        public byte bState;
        public byte bActive;
    }
}
