/*
 * Lets the user pick which Device fulfills each required interface. Load resets all state, keeps
 * the non-null devices and the distinct interface types, and builds one GroupBox per interface.
 * BuildGroup finds the candidates, preselects one through GetPreferredDevice and adds radio
 * buttons whose Tag holds the (interface, device) pair. Radio_Checked writes that pair into
 * selection and raises SelectionChanged, and GetSelected, Selection and IsSelectionComplete read
 * it back. Each Load call discards the previous groups and choices, so reads reflect only the
 * latest Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaTo.Localize;

namespace EldaTo.Devices.Visual
{
    /// <summary>
    /// Feladatorientált eszközválasztó nézet:
    /// minden igényelt interface-hez egy rádiógomb-csoport készül, ahol kiválasztható,
    /// melyik eszköz teljesítse azt (ha több jelölt van).
    /// Csak az interface-t megvalósító és azt támogató eszközök választhatók;
    /// alapértelmezés: a korábbi választás, ha még jelölt, különben az egyetlen jelölt.
    /// <para>
    /// A csoportok az igényelt interface-ek sorrendjében, azokon belül a gombok
    /// az AvailableDevices sorrendjében készülnek.
    /// </para>
    /// </summary>
    public partial class DeviceSelector : UserControl
    {
        /// <summary>
        /// Keyed by interface type. It is filled by BuildGroup's preselection and by Radio_Checked,
        /// and it is cleared in Load.
        /// </summary>
        private readonly Dictionary<Type, Device> selection = new Dictionary<Type, Device>();
        private readonly List<Type> requiredInterfaces = new List<Type>();
        private readonly List<Device> availableDevices = new List<Device>();
        /// <summary>
        /// Shared by all instances and incremented once per constructor, so each selector gets its
        /// own id for its radio GroupNames.
        /// </summary>
        private static int instanceCounter;
        private readonly int instanceId;

        /// <summary>
        /// Az adott interface-hez kiválasztott eszköz, vagy null, ha nincs kiválasztás.
        /// </summary>
        public T GetSelected<T>() where T : class
        {
            Device device;
            // The lookup key is typeof(T), so T must be the interface type exactly as passed to
            // Load; the as cast gives null if the stored device does not implement T.
            if (Selection != null && Selection.TryGetValue(typeof(T), out device))
            {
                return device as T;
            }

            return null;
        }

        public IList<Type> RequiredInterfaces => requiredInterfaces.AsReadOnly();
        public IList<Device> AvailableDevices => availableDevices.AsReadOnly();
        /// <summary>
        /// A new copy on every read, so callers cannot change the internal choices through it.
        /// </summary>
        public Dictionary<Type, Device> Selection => new Dictionary<Type, Device>(selection);

        /// <summary>
        /// Minden igényelt interface-hez van kiválasztott eszköz?
        /// </summary>
        public bool IsSelectionComplete
        {
            get
            {
                foreach (Type type in requiredInterfaces)
                {
                    Device device;
                    // A missing or null entry makes the selection incomplete; with no required
                    // interfaces the loop never runs and the result is true.
                    if (!selection.TryGetValue(type, out device) || device == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Azon interface-ek, amelyekhez NINCS semmilyen kiválasztható eszköz.
        /// </summary>
        public IList<Type> UnsatisfiableInterfaces
        {
            // Recomputed on each read, so it reflects the devices' IsSupported values at that
            // moment, not at Load time.
            get { return requiredInterfaces.Where(i => GetCandidates(i).Count == 0).ToList(); }
        }

        public DeviceSelector()
        {
            // Pre-increment, so the first selector gets id 1.
            instanceId = ++instanceCounter;
            InitializeComponent();
        }

        /// <param name="required">Az igényelt device-interface-ek.</param>
        /// <param name="devices">A választható Device-példányok.</param>
        /// <param name="previousSelection">Korábbi kiválasztás (pl. elmentett beállításból).</param>
        public void Load(
            IEnumerable<Type> required,
            IEnumerable<Device> devices,
            IDictionary<Type, Device> previousSelection = null)
        {
            stpGroups.Children.Clear();
            selection.Clear();
            requiredInterfaces.Clear();
            availableDevices.Clear();

            if (devices != null)
            {
                // The given order is kept, and it is the order in which the radio buttons are
                // later created.
                availableDevices.AddRange(devices.Where(d => d != null));
            }

            if (required != null)
            {
                foreach (Type type in required)
                {
                    // Null entries, non-interface types and repeats are skipped, and the first
                    // occurrence fixes the group order.
                    if (type != null && type.IsInterface && !requiredInterfaces.Contains(type))
                    {
                        requiredInterfaces.Add(type);
                    }
                }
            }

            // With no valid interface only a gray placeholder is shown; IsSelectionComplete is
            // then true.
            if (requiredInterfaces.Count == 0)
            {
                stpGroups.Children.Add(new TextBlock
                {
                    Text = Localize("DeviceSelectorNoDevice"),
                    Foreground = Brushes.DimGray
                });
                return;
            }

            foreach (Type type in requiredInterfaces)
            {
                stpGroups.Children.Add(BuildGroup(type, previousSelection));
            }
        }

        private GroupBox BuildGroup(Type interfaceType, IDictionary<Type, Device> previousSelection)
        {
            StackPanel panel = new StackPanel();
            GroupBox groupBox = new GroupBox
            {
                Header = LocalizeInterface(interfaceType),
                Margin = new Thickness(0, 0, 0, 10),
                Padding = new Thickness(10, 5, 10, 5),
                Content = panel,
                Tag = interfaceType
            };

            List<Device> candidates = GetCandidates(interfaceType);

            // With no candidate the group shows a red message and no selection entry is made, so
            // IsSelectionComplete stays false.
            if (candidates.Count == 0)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = Localize("DeviceSelectorNoDevice"),
                    Foreground = Brushes.Red
                });
                return groupBox;
            }

            Device preferred = GetPreferredDevice(interfaceType, candidates, previousSelection);
            // Radio buttons with the same GroupName in one visual root exclude each other. The
            // instance id keeps two selectors showing the same interface apart: for instance 2 and
            // interface A.IFoo the name is "DeviceSelector2_A.IFoo".
            string groupName = "DeviceSelector" + instanceId.ToString() + "_" + interfaceType.FullName;

            for (int i = 0; i < candidates.Count; i++)
            {
                Device candidate = candidates[i];
                RadioButton radio = new RadioButton
                {
                    Content = GetDeviceLabel(candidate, candidates, i),
                    GroupName = groupName,
                    Margin = new Thickness(0, 3, 0, 3),
                    IsChecked = ReferenceEquals(candidate, preferred),
                    Tag = new KeyValuePair<Type, Device>(interfaceType, candidate)
                };
                radio.Checked += Radio_Checked;
                panel.Children.Add(radio);
            }

            if (preferred != null)
            {
                selection[interfaceType] = preferred;
            }

            return groupBox;
        }

        private List<Device> GetCandidates(Type interfaceType)
        {
            // A device qualifies only if it implements the interface and IsSupportedFor allows it.
            return availableDevices
                .Where(d => interfaceType.IsInstanceOfType(d) && IsSupportedFor(d, interfaceType))
                .ToList();
        }

        /// <summary>
        /// Előre kiválasztott eszköz: a korábbi kiválasztás, ha az még jelölt,
        /// különben egyetlen jelölt esetén az. Több jelölt közül nincs előre választás.
        /// </summary>
        private Device GetPreferredDevice(Type interfaceType, List<Device> candidates, IDictionary<Type, Device> previousSelection)
        {
            Device previous;
            // An earlier choice is reused only if it is still among the candidates, matched by
            // List.Contains.
            if (previousSelection != null &&
                previousSelection.TryGetValue(interfaceType, out previous) &&
                previous != null &&
                candidates.Contains(previous))
            {
                return previous;
            }

            // Several candidates without a valid earlier choice give null, so no radio button
            // starts checked.
            if (candidates.Count == 1)
            {
                return candidates[0];
            }

            return null;
        }

        private static bool IsSupportedFor(Device device, Type interfaceType)
        {
            try
            {
                // Looks up a property named IsSupported on the interface type; without one the
                // device counts as supported.
                PropertyInfo property = interfaceType.GetProperty("IsSupported");
                if (property == null)
                {
                    return true;
                }

                return (bool)property.GetValue(device, null);
            }
            catch
            {
                // Any failure, such as a throwing getter or a property that is not bool, also
                // counts as supported.
                return true;
            }
        }

        private static string LocalizeInterface(Type interfaceType)
        {
            string name = interfaceType.Name;
            if (name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]))
            {
                name = name.Substring(1);
            }

            return Localize(name);
        }

        private static string LocalizeDevice(Device device)
        {
            return Localize(device.GetType().Name);
        }

        /// <summary>
        /// Ha több jelöltnek azonos a felirata, megkülönböztetjük őket: elsődlegesen
        /// a sorozatszámmal, ha nincs, a COM-porttal (soros eszközöknél), végül sorszámmal.
        /// </summary>
        private static string GetDeviceLabel(Device device, List<Device> candidates, int index)
        {
            string name = LocalizeDevice(device);

            // Labels are compared after localization, so two device types that localize to the
            // same text also count as duplicates.
            int sameName = candidates.Count(d => LocalizeDevice(d) == name);
            if (sameName < 2)
            {
                return name;
            }

            string info = device.SerialNumber;
            if (string.IsNullOrWhiteSpace(info))
            {
                var serialDevice = device as SerialDevice;
                if (serialDevice != null)
                {
                    info = serialDevice.ComPort;
                }
            }

            if (string.IsNullOrWhiteSpace(info))
            {
                // The fallback is the 1-based position among the candidates: the second of two
                // unnamed devices becomes "Name (#2)".
                info = "#" + (index + 1).ToString();
            }

            return name + " (" + info + ")";
        }

        private static string Localize(string key)
        {
            try
            {
                string localized = Loki.Localize("str:" + key);
                // A blank result or an exception falls back to the bare key, so a missing
                // translation still shows a readable label.
                return string.IsNullOrWhiteSpace(localized) ? key : localized;
            }
            catch
            {
                return key;
            }
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            // Ignores senders that are not radio buttons or lack the pair Tag set in BuildGroup.
            if (radio == null || !(radio.Tag is KeyValuePair<Type, Device>))
            {
                return;
            }

            KeyValuePair<Type, Device> pair = (KeyValuePair<Type, Device>)radio.Tag;
            // Only the newly checked button raises Checked; the unchecked sibling needs no
            // handling because the entry for that interface is overwritten.
            selection[pair.Key] = pair.Value;

            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectionChanged;
    }
}
