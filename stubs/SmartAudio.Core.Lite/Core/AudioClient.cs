// Stand-in for the framework's client model: the base of every client, the page modules, the
// feature enumerator that holds them in tab order, and the item selector.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CxHDAudioAPILib;
using SmartAudio.Core.Audio;
using SmartAudio.Core.Interfaces;

namespace SmartAudio.Core
{
    /// <summary>A named client of the driver that bindings can watch.</summary>
    public class AudioClient : INotifyPropertyChanged
    {
        public IClientManager _clientManager;

        public AudioClient(string name, CxHDAudioFactory audioFactory)
        {
            Name = name;
            AudioFactory = audioFactory;
            _clientManager = SmartAudio.Core.ClientManager.Instance;
        }

        public string Name { get; }
        public CxHDAudioFactory AudioFactory { get; }
        public IClientManager ClientManager { get { return _clientManager; } set { _clientManager = value; } }

        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SubscribeToPropertyChanges(PropertyChangedEventHandler handler)
        {
            PropertyChanged += handler;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        public virtual bool OnLanguageChanged(object reserved)
        {
            return true;
        }

        public virtual bool OnRestoreToDefaults(SmartAudioSettings smartAudioSettings)
        {
            return true;
        }
    }

    /// <summary>The model of one page of the main window.</summary>
    public class AudioFeatureClientModule : AudioClient
    {
        public AudioFeatureClientModule(string name, CxAudioFeatureFactory audioFeatureFactory)
            : base(name, audioFeatureFactory.AudioFactory)
        {
            AudioFeatureFactory = audioFeatureFactory;
        }

        public CxAudioFeatureFactory AudioFeatureFactory { get; }
        public bool IsRootItem { get; set; }
        public string HeaderText { get; set; }

        /// <summary>The name of the page handler that shows this client: its own name with "Client" made "Page".</summary>
        public virtual string Handler
        {
            get { return Name.Replace("Client", "Page"); }
        }
    }

    /// <summary>A category that pages are filed under.</summary>
    public class AudioFeatureCategory
    {
    }

    public class MainCategory : AudioFeatureCategory
    {
        public MainCategory(CxHDAudioFactory audioFactory)
        {
        }
    }

    /// <summary>The pages of the program, in the order they were added.</summary>
    public class AudioFeatureEnumerator : AudioClient
    {
        private readonly List<AudioFeatureClientModule> _children = new List<AudioFeatureClientModule>();

        public AudioFeatureEnumerator(CxHDAudioFactory audioFactory)
            : base("Audio Feature Enumerator", audioFactory)
        {
        }

        public IList<AudioFeatureClientModule> Children { get { return _children.AsReadOnly(); } }

        public void AddChildItem(AudioFeatureClientModule module, bool initialize, IClientManager clientManager, AudioFeatureCategory category, bool isHidden)
        {
            module.ClientManager = clientManager;
            clientManager.RegisterModule(module);
            _children.Add(module);
            if (initialize)
                module.Initialize();
        }
    }
}

namespace SmartAudio.Core.Client
{
    /// <summary>A list of named items (keys) with a value each, and the one selected.</summary>
    public class ItemSelector<TKey, TValue> : AudioClient
    {
        private readonly List<KeyValuePair<TKey, TValue>> _items = new List<KeyValuePair<TKey, TValue>>();
        private TKey _selectedItem;

        public ItemSelector(string name)
            : base(name, null)
        {
        }

        public ObservableCollection<TKey> ItemsCollection { get; } = new ObservableCollection<TKey>();

        public void AddItem(TKey key, TValue value)
        {
            _items.Add(new KeyValuePair<TKey, TValue>(key, value));
            ItemsCollection.Add(key);
        }

        public void Clear()
        {
            _items.Clear();
            ItemsCollection.Clear();
        }

        public int IndexOfItem(TKey key)
        {
            return ItemsCollection.IndexOf(key);
        }

        /// <summary>The key of the first item with this value; an empty one when no item has it.</summary>
        public TKey LookupKeyFromValue(TValue value)
        {
            foreach (var item in _items)
                if (EqualityComparer<TValue>.Default.Equals(item.Value, value))
                    return item.Key;
            return Empty<TKey>();
        }

        /// <summary>The value of the item with this key; an empty one when there is no such item.</summary>
        public TValue LookupValueFromKey(TKey key)
        {
            foreach (var item in _items)
                if (EqualityComparer<TKey>.Default.Equals(item.Key, key))
                    return item.Value;
            return Empty<TValue>();
        }

        private static T Empty<T>()
        {
            return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
        }

        public virtual TKey SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                FirePropertyChanged("SelectedItem");
            }
        }

        /// <summary>The value of the selected item; setting it selects the item that has it.</summary>
        public virtual TValue SelectedValue
        {
            get { return LookupValueFromKey(SelectedItem); }
            set { SelectedItem = LookupKeyFromValue(value); }
        }
    }
}
