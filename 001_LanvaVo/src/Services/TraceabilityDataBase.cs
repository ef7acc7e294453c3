/*
 * Loads traceability reference lists from JSON returned by RemoteFunctions.Current.LoadJsonFile
 * and exposes them as properties that raise PropertyChanged. The constructor installs empty
 * collections, then LoadData builds four new collections and assigns them through the setters.
 * Custom manufacturer entries are also merged into the main manufacturer list, renaming entries
 * whose code matches or appending new ones.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;

namespace LanvaVo.Services
{
    public class TraceabilityDataBase : ITraceabilityDataBase, INotifyPropertyChanged
    {
        private string status;
        private ICollection<ITraceabilityCompound> compounds;
        private ICollection<ITraceabilityComponent> components;
        private ICollection<ITraceabilityManufacturer> manufacturers;
        private ICollection<ITraceabilityManufacturer> customManufacturers;

        public string Status
        {
            get { return status; }
            private set
            {
                // Ordinal comparison, so setting an identical string, or null when already null,
                // raises no event.
                if (string.Equals(status, value, System.StringComparison.Ordinal))
                    return;
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public ICollection<ITraceabilityCompound> Compounds
        {
            get { return compounds; }
            set
            {
                // For these collections this is reference equality, so a new collection with
                // identical contents still raises PropertyChanged, while reassigning the same
                // instance does not.
                if (Equals(compounds, value))
                    return;
                compounds = value;
                OnPropertyChanged(nameof(Compounds));
            }
        }

        public ICollection<ITraceabilityComponent> Components
        {
            get { return components; }
            set
            {
                if (Equals(components, value))
                    return;
                components = value;
                OnPropertyChanged(nameof(Components));
            }
        }

        public ICollection<ITraceabilityManufacturer> Manufacturers
        {
            get { return manufacturers; }
            set
            {
                if (Equals(manufacturers, value))
                    return;
                manufacturers = value;
                OnPropertyChanged(nameof(Manufacturers));
            }
        }

        public ICollection<ITraceabilityManufacturer> CustomManufacturers
        {
            get { return customManufacturers; }
            set
            {
                if (Equals(customManufacturers, value))
                    return;
                customManufacturers = value;
                OnPropertyChanged(nameof(CustomManufacturers));
            }
        }

        public TraceabilityDataBase()
        {
            // The field already starts as null, so this assignment raises nothing.
            Status = null;

            // Empty collections keep every property non-null until LoadData replaces them with its
            // own instances.
            Compounds = new ObservableCollection<ITraceabilityCompound>();
            Manufacturers = new ObservableCollection<ITraceabilityManufacturer>();
            CustomManufacturers = new ObservableCollection<ITraceabilityManufacturer>();
            Components = new ObservableCollection<ITraceabilityComponent>();

            LoadData();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void LoadData()
        {
            // Deserializing to object gives a Newtonsoft token tree read dynamically. Its
            // Compound, Manufacturer, Component and CustomManufacturer members are iterated as
            // arrays of objects that have a Code field plus a name field.
            dynamic json = JsonConvert.DeserializeObject<object>(RemoteFunctions.Current.LoadJsonFile("Traceability", true));

            // Filling locals and assigning them at the end means each property changes once, to a
            // fully populated collection, instead of raising a CollectionChanged event per item.
            ObservableCollection<ITraceabilityCompound> obsCompounds = new ObservableCollection<ITraceabilityCompound>();
            ObservableCollection<ITraceabilityManufacturer> obsManufacturers = new ObservableCollection<ITraceabilityManufacturer>();
            ObservableCollection<ITraceabilityComponent> obsComponents = new ObservableCollection<ITraceabilityComponent>();
            ObservableCollection<ITraceabilityManufacturer> obsCustomManufacturers = new ObservableCollection<ITraceabilityManufacturer>();

            // With a null result all four properties end up as empty collections.
            if (json != null)
            {
                
                foreach(var c in json.Compound)
                {
                    obsCompounds.Add( new Compound()
                    {
                        Code = (string)c.Code,
                        Name = (string)c.Compound
                    });
                }

                foreach (var m in json.Manufacturer)
                {
                    obsManufacturers.Add(new Manufacturer()
                    {
                        Code = (string)m.Code,
                        Name = (string)m.Company
                    });
                }

                foreach (var m in json.Component)
                {
                    obsComponents.Add(new Component()
                    {
                        Code = (string)m.Code,
                        Name = (string)m.Component
                    });
                }

                // This runs after the Manufacturer loop because it merges into that list. For
                // example, main {Code "A", Company "X"} plus custom {Code "A", Company "Y"}
                // renames A to Y, while a custom entry with Code "B" is appended.
                foreach (var m in json.CustomManufacturer)
                {
                    var cm = new Manufacturer()
                    {
                        Code = (string)m.Code,
                        Name = (string)m.Company
                    };
                    obsCustomManufacturers.Add(cm);


                    // Equals is a case-sensitive ordinal match, and FirstOrDefault means only the
                    // first entry with a duplicate code is renamed.
                    ITraceabilityManufacturer t = obsManufacturers.FirstOrDefault(i => i.Code.Equals(cm.Code));

                    if (t != null)
                    {
                        // Renaming in place keeps the entry's position and identity in the main
                        // list.
                        t.Name = cm.Name;
                    }
                    else
                    {
                        // The same instance now sits in both the custom and the main list, so a
                        // later rename of one shows in the other.
                        obsManufacturers.Add(cm);
                    }
                }
            }

            Compounds = obsCompounds;
            Manufacturers = obsManufacturers;
            Components = obsComponents;
            CustomManufacturers = obsCustomManufacturers;

        }
    }
}
