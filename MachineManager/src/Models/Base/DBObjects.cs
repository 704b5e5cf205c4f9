/*
 * Defines entity classes that mirror database rows. Each one holds its column values plus links to
 * related rows, either as single parent objects or as ObservableCollections of child objects.
 * Every property setter first compares the new value with the stored one: strings ordinally,
 * numbers with ==, and objects or collections with object.Equals. Only when the values differ does
 * it store the new value and call OnPropertyChanged with the property's name, so listeners hear
 * about each real change once. A numeric foreign-key column and its matching object reference are
 * stored separately and never update each other, so callers must keep each pair consistent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MachineManager.Models.Base;

namespace MachineManager.Models.Base {
  public partial class Languages : INotifyPropertyChanged {
    private Int32 _id;
    private String _name;
    private String _code;
    private String _code_long;
    /// <summary>
    /// Child collections are created when the object is built, so a new Languages can have rows
    /// added at once without a null check. They stay non-null unless a caller assigns null to the
    /// property.
    /// </summary>
    private ObservableCollection<Models.Browsers> _Browsers = new ObservableCollection<Models.Browsers>();
    private ObservableCollection<Models.Countries> _Countries = new ObservableCollection<Models.Countries>();
    private ObservableCollection<Models.MachineImages> _MachineImages = new ObservableCollection<Models.MachineImages>();
    /// <summary>
    /// The field-targeted attribute applies to the compiler-generated delegate field behind the
    /// event. This keeps the subscriber list out of field-based serialization of the object.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Leaves every column at its default: Int32 columns start at 0 and strings at null. A freshly
    /// built instance therefore reports id 0 until one is assigned.
    /// </summary>
    public Languages() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        // Returning early on an equal value suppresses the event. For example, setting id to 5
        // twice in a row raises PropertyChanged only for the first assignment.
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public String name {
      get {
        return _name;
      }
      set {
        // Ordinal comparison is case-sensitive: changing "En" to "en" counts as a change and
        // notifies. Assigning null over null does not notify, but null to "" does.
        if ((String.Equals(_name, value, System.StringComparison.Ordinal)))
          return;
        _name = value;
        OnPropertyChanged("name");
      }
    }

    public String code {
      get {
        return _code;
      }
      set {
        if ((String.Equals(_code, value, System.StringComparison.Ordinal)))
          return;
        _code = value;
        OnPropertyChanged("code");
      }
    }

    public String code_long {
      get {
        return _code_long;
      }
      set {
        if ((String.Equals(_code_long, value, System.StringComparison.Ordinal)))
          return;
        _code_long = value;
        OnPropertyChanged("code_long");
      }
    }
    #endregion

    #region Foreign Keys
    public ObservableCollection<Models.Browsers> Browsers {
      get {
        return _Browsers;
      }
      set {
        // ObservableCollection does not override Equals, so this is a reference check. Assigning a
        // different collection with the same items still notifies. Adding or removing items in the
        // current collection does not raise PropertyChanged here; only the collection's own
        // CollectionChanged reports that.
        if (object.Equals(_Browsers, value))
          return;
        _Browsers = value;
        OnPropertyChanged("Browsers");
      }
    }

    public ObservableCollection<Models.Countries> Countries {
      get {
        return _Countries;
      }
      set {
        if (object.Equals(_Countries, value))
          return;
        _Countries = value;
        OnPropertyChanged("Countries");
      }
    }

    public ObservableCollection<Models.MachineImages> MachineImages {
      get {
        return _MachineImages;
      }
      set {
        if (object.Equals(_MachineImages, value))
          return;
        _MachineImages = value;
        OnPropertyChanged("MachineImages");
      }
    }
    #endregion

    /// <summary>
    /// The delegate is copied to a local first, so an unsubscribe between the null check and the
    /// call cannot cause a null dereference. Every caller passes a literal property name, so
    /// renaming a property also means updating its string.
    /// </summary>
    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

namespace MachineManager.Models.Base {
  /// <summary>
  /// Link row joining one machine to one browser plugin. It carries both the raw key columns and
  /// the resolved objects.
  /// </summary>
  public class MachineBrowserPlugins : INotifyPropertyChanged {
    private Int32 _id;
    private Int32 _machine_id;
    private Int32 _browser_plugin_id;
    /// <summary>
    /// Not kept in sync with browser_plugin_id. Setting one leaves the other unchanged, and each
    /// raises its own notification.
    /// </summary>
    private Models.BrowserPlugins _BrowserPlugin;
    private Models.Machines _Machine;
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    public MachineBrowserPlugins() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public Int32 machine_id {
      get {
        return _machine_id;
      }
      set {
        if ((_machine_id == value))
          return;
        _machine_id = value;
        OnPropertyChanged("machine_id");
      }
    }

    public Int32 browser_plugin_id {
      get {
        return _browser_plugin_id;
      }
      set {
        if ((_browser_plugin_id == value))
          return;
        _browser_plugin_id = value;
        OnPropertyChanged("browser_plugin_id");
      }
    }
    #endregion

    #region Foreign Keys
    public Models.BrowserPlugins BrowserPlugin {
      get {
        return _BrowserPlugin;
      }
      set {
        // object.Equals defers to whatever equality Models.BrowserPlugins defines; with default
        // equality this is a reference comparison. A different instance with the same data would
        // then still be stored and notified.
        if (object.Equals(_BrowserPlugin, value))
          return;
        _BrowserPlugin = value;
        OnPropertyChanged("BrowserPlugin");
      }
    }

    public Models.Machines Machine {
      get {
        return _Machine;
      }
      set {
        if (object.Equals(_Machine, value))
          return;
        _Machine = value;
        OnPropertyChanged("Machine");
      }
    }
    #endregion

    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

namespace MachineManager.Models.Base {
  /// <summary>
  /// Link row joining one machine to one font, with the same key/reference pairing and notification
  /// pattern as the plugin link.
  /// </summary>
  public class MachineFonts : INotifyPropertyChanged {
    private Int32 _id;
    private Int32 _machine_id;
    private Int32 _font_id;
    private Models.Machines _Machine;
    /// <summary>
    /// Independent of font_id, just like Machine is independent of machine_id.
    /// </summary>
    private Models.Fonts _Font;
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    public MachineFonts() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public Int32 machine_id {
      get {
        return _machine_id;
      }
      set {
        if ((_machine_id == value))
          return;
        _machine_id = value;
        OnPropertyChanged("machine_id");
      }
    }

    public Int32 font_id {
      get {
        return _font_id;
      }
      set {
        if ((_font_id == value))
          return;
        _font_id = value;
        OnPropertyChanged("font_id");
      }
    }
    #endregion

    #region Foreign Keys
    public Models.Machines Machine {
      get {
        return _Machine;
      }
      set {
        if (object.Equals(_Machine, value))
          return;
        _Machine = value;
        OnPropertyChanged("Machine");
      }
    }

    public Models.Fonts Font {
      get {
        return _Font;
      }
      set {
        if (object.Equals(_Font, value))
          return;
        _Font = value;
        OnPropertyChanged("Font");
      }
    }
    #endregion

    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

namespace MachineManager.Models.Base {
  /// <summary>
  /// Image entity belonging to one language, with a collection of the machines that use it.
  /// </summary>
  public class MachineImages : INotifyPropertyChanged {
    private Int32 _id;
    private String _name;
    private String _file_name;
    /// <summary>
    /// Although it ends in _id, this column is a String and is compared ordinally, unlike the Int32
    /// key columns.
    /// </summary>
    private String _os_type_id;
    /// <summary>
    /// Held as Int16 rather than bool, so any 16-bit value can be stored. Each distinct value
    /// counts as a change and notifies.
    /// </summary>
    private Int16 _is_torrent;
    private Int32 _language_id;
    private String _icon_resource_name;
    private Models.Languages _Language;
    /// <summary>
    /// The collection starts empty, so it can be filled straight away.
    /// </summary>
    private ObservableCollection<Models.Machines> _Machines = new ObservableCollection<Models.Machines>();
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    public MachineImages() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public String name {
      get {
        return _name;
      }
      set {
        if ((String.Equals(_name, value, System.StringComparison.Ordinal)))
          return;
        _name = value;
        OnPropertyChanged("name");
      }
    }

    public String file_name {
      get {
        return _file_name;
      }
      set {
        if ((String.Equals(_file_name, value, System.StringComparison.Ordinal)))
          return;
        _file_name = value;
        OnPropertyChanged("file_name");
      }
    }

    public String os_type_id {
      get {
        return _os_type_id;
      }
      set {
        if ((String.Equals(_os_type_id, value, System.StringComparison.Ordinal)))
          return;
        _os_type_id = value;
        OnPropertyChanged("os_type_id");
      }
    }

    public Int16 is_torrent {
      get {
        return _is_torrent;
      }
      set {
        if ((_is_torrent == value))
          return;
        _is_torrent = value;
        OnPropertyChanged("is_torrent");
      }
    }

    public Int32 language_id {
      get {
        return _language_id;
      }
      set {
        if ((_language_id == value))
          return;
        _language_id = value;
        OnPropertyChanged("language_id");
      }
    }

    public String icon_resource_name {
      get {
        return _icon_resource_name;
      }
      set {
        if ((String.Equals(_icon_resource_name, value, System.StringComparison.Ordinal)))
          return;
        _icon_resource_name = value;
        OnPropertyChanged("icon_resource_name");
      }
    }
    #endregion

    #region Foreign Keys
    public Models.Languages Language {
      get {
        return _Language;
      }
      set {
        // Setting Language does not change language_id. Both must be assigned to keep the row and
        // its object consistent.
        if (object.Equals(_Language, value))
          return;
        _Language = value;
        OnPropertyChanged("Language");
      }
    }

    public ObservableCollection<Models.Machines> Machines {
      get {
        return _Machines;
      }
      set {
        if (object.Equals(_Machines, value))
          return;
        _Machines = value;
        OnPropertyChanged("Machines");
      }
    }
    #endregion

    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

namespace MachineManager.Models.Base {
  /// <summary>
  /// Central entity that points to one country, image, resolution, scale factor, browser and
  /// wallpaper, each through both an Int32 key and an object reference. It also owns collections of
  /// its font and browser-plugin link rows.
  /// </summary>
  public class Machines : INotifyPropertyChanged {
    private Int32 _id;
    private Int32 _user_id;
    private String _name;
    private Int32 _country_id;
    private Int32 _machine_image_id;
    private Int32 _resolution_id;
    private Int32 _scale_factor_id;
    /// <summary>
    /// Int16 flag compared numerically. Any non-equal value, not only a switch between two states,
    /// raises a notification.
    /// </summary>
    private Int16 _use_encryption;
    /// <summary>
    /// Only stored and compared here; this class performs no encryption or decryption.
    /// </summary>
    private String _encryption_password_encrypted;
    private Int32 _browser_id;
    private Int32 _wallpaper_id;
    /// <summary>
    /// Both link-row collections are created eagerly, so a new machine starts with empty, non-null
    /// font and plugin lists.
    /// </summary>
    private ObservableCollection<Models.MachineBrowserPlugins> _MachineBrowserPlugins = new ObservableCollection<Models.MachineBrowserPlugins>();
    private ObservableCollection<Models.MachineFonts> _MachineFonts = new ObservableCollection<Models.MachineFonts>();
    private Models.Countries _Country;
    private Models.MachineImages _MachineImage;
    private Models.Resolutions _Resolution;
    private Models.Browsers _Browser;
    private Models.Wallpapers _Wallpaper;
    private Models.ScaleFactors _ScaleFactor;
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// All key columns start at 0 and all references at null. A new machine therefore has no
    /// related objects until a caller sets them.
    /// </summary>
    public Machines() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public Int32 user_id {
      get {
        return _user_id;
      }
      set {
        if ((_user_id == value))
          return;
        _user_id = value;
        OnPropertyChanged("user_id");
      }
    }

    public String name {
      get {
        return _name;
      }
      set {
        if ((String.Equals(_name, value, System.StringComparison.Ordinal)))
          return;
        _name = value;
        OnPropertyChanged("name");
      }
    }

    public Int32 country_id {
      get {
        return _country_id;
      }
      set {
        if ((_country_id == value))
          return;
        _country_id = value;
        OnPropertyChanged("country_id");
      }
    }

    public Int32 machine_image_id {
      get {
        return _machine_image_id;
      }
      set {
        if ((_machine_image_id == value))
          return;
        _machine_image_id = value;
        OnPropertyChanged("machine_image_id");
      }
    }

    public Int32 resolution_id {
      get {
        return _resolution_id;
      }
      set {
        if ((_resolution_id == value))
          return;
        _resolution_id = value;
        OnPropertyChanged("resolution_id");
      }
    }

    public Int32 scale_factor_id {
      get {
        return _scale_factor_id;
      }
      set {
        if ((_scale_factor_id == value))
          return;
        _scale_factor_id = value;
        OnPropertyChanged("scale_factor_id");
      }
    }

    public Int16 use_encryption {
      get {
        return _use_encryption;
      }
      set {
        if ((_use_encryption == value))
          return;
        _use_encryption = value;
        OnPropertyChanged("use_encryption");
      }
    }

    public String encryption_password_encrypted {
      get {
        return _encryption_password_encrypted;
      }
      set {
        // Ordinal comparison, so a value differing only in letter case is stored and notifies.
        if ((String.Equals(_encryption_password_encrypted, value, System.StringComparison.Ordinal)))
          return;
        _encryption_password_encrypted = value;
        OnPropertyChanged("encryption_password_encrypted");
      }
    }

    public Int32 browser_id {
      get {
        return _browser_id;
      }
      set {
        if ((_browser_id == value))
          return;
        _browser_id = value;
        OnPropertyChanged("browser_id");
      }
    }

    public Int32 wallpaper_id {
      get {
        return _wallpaper_id;
      }
      set {
        if ((_wallpaper_id == value))
          return;
        _wallpaper_id = value;
        OnPropertyChanged("wallpaper_id");
      }
    }
    #endregion

    #region Foreign Keys
    public ObservableCollection<Models.MachineBrowserPlugins> MachineBrowserPlugins {
      get {
        return _MachineBrowserPlugins;
      }
      set {
        // This compares collection references, so swapping in a new collection notifies even if
        // its contents match the old one.
        if (object.Equals(_MachineBrowserPlugins, value))
          return;
        _MachineBrowserPlugins = value;
        OnPropertyChanged("MachineBrowserPlugins");
      }
    }

    public ObservableCollection<Models.MachineFonts> MachineFonts {
      get {
        return _MachineFonts;
      }
      set {
        if (object.Equals(_MachineFonts, value))
          return;
        _MachineFonts = value;
        OnPropertyChanged("MachineFonts");
      }
    }

    /// <summary>
    /// The setters for Country, MachineImage, Resolution, Browser, Wallpaper and ScaleFactor leave
    /// their key columns untouched, so callers must also set the matching _id column.
    /// </summary>
    public Models.Countries Country {
      get {
        return _Country;
      }
      set {
        if (object.Equals(_Country, value))
          return;
        _Country = value;
        OnPropertyChanged("Country");
      }
    }

    public Models.MachineImages MachineImage {
      get {
        return _MachineImage;
      }
      set {
        if (object.Equals(_MachineImage, value))
          return;
        _MachineImage = value;
        OnPropertyChanged("MachineImage");
      }
    }

    public Models.Resolutions Resolution {
      get {
        return _Resolution;
      }
      set {
        if (object.Equals(_Resolution, value))
          return;
        _Resolution = value;
        OnPropertyChanged("Resolution");
      }
    }

    public Models.Browsers Browser {
      get {
        return _Browser;
      }
      set {
        if (object.Equals(_Browser, value))
          return;
        _Browser = value;
        OnPropertyChanged("Browser");
      }
    }

    public Models.Wallpapers Wallpaper {
      get {
        return _Wallpaper;
      }
      set {
        if (object.Equals(_Wallpaper, value))
          return;
        _Wallpaper = value;
        OnPropertyChanged("Wallpaper");
      }
    }

    public Models.ScaleFactors ScaleFactor {
      get {
        return _ScaleFactor;
      }
      set {
        if (object.Equals(_ScaleFactor, value))
          return;
        _ScaleFactor = value;
        OnPropertyChanged("ScaleFactor");
      }
    }
    #endregion

    /// <summary>
    /// Public and virtual, so a subclass can override it to observe or reroute every property
    /// notification from this entity.
    /// </summary>
    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}

namespace MachineManager.Models.Base {
  /// <summary>
  /// Smallest entity here, with only an id and a name and no related objects or collections.
  /// </summary>
  public class Packages : INotifyPropertyChanged {
    private Int32 _id;
    private String _name;
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Starts with id 0 and a null name.
    /// </summary>
    public Packages() { }

    #region Columns
    public Int32 id {
      get {
        return _id;
      }
      set {
        if ((_id == value))
          return;
        _id = value;
        OnPropertyChanged("id");
      }
    }

    public String name {
      get {
        return _name;
      }
      set {
        // As in the other classes, an ordinal match with the stored name skips both the assignment
        // and the notification.
        if ((String.Equals(_name, value, System.StringComparison.Ordinal)))
          return;
        _name = value;
        OnPropertyChanged("name");
      }
    }
    #endregion

    /// <summary>
    /// Raises the event only when at least one handler is attached; with no subscribers, a property
    /// change just updates the field.
    /// </summary>
    public virtual void OnPropertyChanged(String propertyName) {
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
