/*
 * Decides where device properties are shown: a grouping names a category and a group inside it,
 * each with a sort order, and the reserved groupings supply the ones every device shares.
 * Containers hold one category's properties in groups kept in ascending group sort order.
 * ToCategories builds these containers from property-to-grouping registrations: it creates a
 * container per category name, places each property with Add, then sorts the properties inside
 * each group and finally the categories. Combine merges another list of containers into an
 * existing one by category name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Where a property is shown: a category and, inside it, a group, each with a sort order.
    /// </summary>
    public class DevicePropertyGrouping : IEquatable<DevicePropertyGrouping>
    {
        public DevicePropertyGrouping(string categoryName, string groupName, int categorySortOrder = 0, int groupSortOrder = 0)
        {
            CategoryName = categoryName;
            GroupName = groupName;
            CategorySortOrder = categorySortOrder;
            GroupSortOrder = groupSortOrder;
        }

        public string CategoryName { get; }

        public string GroupName { get; }

        public string CategoryDisplayName { get; set; }

        public string GroupDisplayName { get; set; }

        public int CategorySortOrder { get; set; }

        public int GroupSortOrder { get; set; }

        public bool Equals(DevicePropertyGrouping other)
        {
            // Only the two names take part in equality, so groupings that differ only in display
            // names or sort orders are equal.
            return other != null && CategoryName == other.CategoryName && GroupName == other.GroupName;
        }

        public override bool Equals(object obj) => Equals(obj as DevicePropertyGrouping);

        /// <summary>
        /// Null names hash as empty strings; the control-character separator keeps pairs such as
        /// ("ab","c") and ("a","bc") from producing the same joined string, and equal names always
        /// give equal hashes as Equals requires.
        /// </summary>
        public override int GetHashCode() => ((CategoryName ?? string.Empty) + "\u0001" + (GroupName ?? string.Empty)).GetHashCode();

        public override string ToString() => $"{CategoryName}/{GroupName}";
    }

    /// <summary>
    /// The groupings shared by every device.
    /// </summary>
    public static class ReservedPropertyGroupings
    {
        public const string HealthCategoryName = "Health";

        /// <summary>
        /// Category groupings use one name for both category and group, and the given order is the
        /// category sort order; for example Moisture gets category "Moisture", group "Moisture",
        /// category order 1 and group order 0.
        /// </summary>
        public static DevicePropertyGrouping WeightCategory { get; } = Category("Weight", Properties.Resource.Weight, 0);

        public static DevicePropertyGrouping MoistureCategory { get; } = Category("Moisture", Properties.Resource.Moisture, 1);

        public static DevicePropertyGrouping TestWeightCategory { get; } = Category("TestWeight", Properties.Resource.TestWeight, 2);

        public static DevicePropertyGrouping LevelCategory { get; } = Category("Level", Properties.Resource.Level, 3);

        public static DevicePropertyGrouping ErrorHandlingCategory { get; } = Category("ErrorHandling", Properties.Resource.ErrorHandling, 10);

        /// <summary>
        /// Sensor groupings all sit in the "Sensors" category at category order 0, and their order
        /// is the group order, so WeightSensor (0) comes before LevelSensor (3) inside that
        /// category.
        /// </summary>
        public static DevicePropertyGrouping WeightSensorGrouping { get; } = Sensor("WeightSensor", Properties.Resource.WeightSensor, 0);

        public static DevicePropertyGrouping MoistureSensorGrouping { get; } = Sensor("MoistureSensor", Properties.Resource.MoistureSensor, 1);

        public static DevicePropertyGrouping TestWeightSensorGrouping { get; } = Sensor("TestWeightSensor", Properties.Resource.TestWeightSensor, 2);

        public static DevicePropertyGrouping LevelSensorGrouping { get; } = Sensor("LevelSensor", Properties.Resource.LevelSensor, 3);

        /// <summary>
        /// Info groupings share the "Info" category; by group order Gateway (0) comes first, then
        /// Sensor (1), then Chamber (2).
        /// </summary>
        public static DevicePropertyGrouping SensorInfo { get; } = Info("Sensor", Properties.Resource.SensorInfo, 1);

        public static DevicePropertyGrouping GatewayInfoGrouping { get; } = Info("Gateway", Properties.Resource.GatewayInfo, 0);

        public static DevicePropertyGrouping ChamberInfoGrouping { get; } = Info("Chamber", Properties.Resource.ChamberInfo, 2);

        /// <summary>
        /// Each read builds a new array, but the array holds the same shared grouping instance,
        /// whose display names and sort orders can still be set.
        /// </summary>
        public static DevicePropertyGrouping[] WeightGroupings => new[] { WeightCategory };

        public static DevicePropertyGrouping[] MoistureGroupings => new[] { MoistureCategory };

        public static DevicePropertyGrouping[] TestWeightGroupings => new[] { TestWeightCategory };

        private static DevicePropertyGrouping Category(string name, string displayName, int sortOrder)
        {
            // The group display name is set to the category display name, since the group is the
            // whole category here.
            return new DevicePropertyGrouping(name, name, sortOrder) { CategoryDisplayName = displayName, GroupDisplayName = displayName };
        }

        private static DevicePropertyGrouping Sensor(string name, string displayName, int sortOrder)
        {
            return new DevicePropertyGrouping("Sensors", name, 0, sortOrder) { CategoryDisplayName = Properties.Resource.Sensors, GroupDisplayName = displayName };
        }

        private static DevicePropertyGrouping Info(string name, string displayName, int sortOrder)
        {
            return new DevicePropertyGrouping("Info", name, 0, sortOrder) { CategoryDisplayName = Properties.Resource.Info, GroupDisplayName = displayName };
        }
    }

    /// <summary>
    /// The properties of one group inside a category.
    /// </summary>
    public class DevicePropertyGroup<T> where T : IDeviceProperty
    {
        public DevicePropertyGroup(string groupName, string groupDisplayName, int sortOrder)
        {
            GroupName = groupName;
            GroupDisplayName = groupDisplayName;
            SortOrder = sortOrder;
            Properties = new List<T>();
        }

        public string GroupName { get; }

        public string GroupDisplayName { get; }

        public int SortOrder { get; }

        /// <summary>
        /// The list is changed in place: Add appends to it and ToCategories reorders it by clearing
        /// and refilling it.
        /// </summary>
        public IList<T> Properties { get; }
    }

    /// <summary>
    /// The properties of one category, in groups.
    /// </summary>
    public class CategorizedPropertyContainer<T> where T : IDeviceProperty
    {
        public CategorizedPropertyContainer(string categoryName, string categoryDisplayName, int sortOrder)
        {
            CategoryName = categoryName;
            CategoryDisplayName = categoryDisplayName;
            SortOrder = sortOrder;
            PropertyGroups = new List<DevicePropertyGroup<T>>();
        }

        /// <summary>Copies the category and its groups (the property lists are copied too).</summary>
        public CategorizedPropertyContainer(CategorizedPropertyContainer<T> other)
            : this(other.CategoryName, other.CategoryDisplayName, other.SortOrder)
        {
            // Each group and its list are new objects, but the property instances in them are the
            // same ones as in the source.
            foreach (var group in other.PropertyGroups)
            {
                var copy = new DevicePropertyGroup<T>(group.GroupName, group.GroupDisplayName, group.SortOrder);
                foreach (var property in group.Properties)
                {
                    copy.Properties.Add(property);
                }

                PropertyGroups.Add(copy);
            }
        }

        public string CategoryName { get; }

        public string CategoryDisplayName { get; }

        public int SortOrder { get; }

        public IList<DevicePropertyGroup<T>> PropertyGroups { get; }

        /// <summary>
        /// Properties come out group by group, in the order of PropertyGroups and then each group's
        /// list.
        /// </summary>
        public IEnumerable<T> Properties => PropertyGroups.SelectMany(g => g.Properties);

        /// <summary>Adds a property under its group, creating the group when needed.</summary>
        public void Add(DevicePropertyGrouping grouping, T property)
        {
            // Groups are matched by name only; the grouping's category name is not checked. When a
            // group is created, its display name and sort order come from the first grouping that
            // names it.
            var group = PropertyGroups.FirstOrDefault(g => g.GroupName == grouping.GroupName);
            if (group == null)
            {
                group = new DevicePropertyGroup<T>(grouping.GroupName, grouping.GroupDisplayName, grouping.GroupSortOrder);
                // The index moves past every group whose order is at most the new one, so ties
                // keep arrival order; with group orders [0,2,2,5] a new group of order 2 goes in
                // at index 3, before 5.
                var index = 0;
                while (index < PropertyGroups.Count && PropertyGroups[index].SortOrder <= group.SortOrder)
                {
                    index++;
                }

                PropertyGroups.Insert(index, group);
            }

            // Contains uses T's default equality, so adding the same property twice leaves one
            // entry.
            if (!group.Properties.Contains(property))
            {
                group.Properties.Add(property);
            }
        }
    }

    public static class CategorizedPropertyContainerExtensions
    {
        /// <summary>
        /// Merges <paramref name="other"/> into <paramref name="categories"/>: groups of a category
        /// already present are joined, new categories are added.
        /// </summary>
        public static void Combine<T>(this IList<CategorizedPropertyContainer<T>> categories, IEnumerable<CategorizedPropertyContainer<T>> other)
            where T : IDeviceProperty
        {
            // Categories not yet present are appended at the end, and the list is not re-sorted by
            // category sort order.
            foreach (var category in other)
            {
                var existing = categories.FirstOrDefault(c => c.CategoryName == category.CategoryName);
                if (existing == null)
                {
                    // A copy is added so that later changes to the other container's group lists
                    // do not show up in this list.
                    categories.Add(new CategorizedPropertyContainer<T>(category));
                    continue;
                }

                foreach (var group in category.PropertyGroups)
                {
                    // The grouping is rebuilt only to feed Add, which reads just the group name,
                    // display name and sort order; the existing category keeps its own display
                    // name and sort order.
                    var grouping = new DevicePropertyGrouping(category.CategoryName, group.GroupName, category.SortOrder, group.SortOrder)
                    {
                        GroupDisplayName = group.GroupDisplayName
                    };
                    foreach (var property in group.Properties)
                    {
                        // Add skips properties already in the group and inserts groups missing
                        // from the existing category at their sorted position.
                        existing.Add(grouping, property);
                    }
                }
            }
        }

        /// <summary>
        /// Builds sorted categories from registrations of properties under groupings.
        /// </summary>
        public static List<CategorizedPropertyContainer<T>> ToCategories<T>(this IEnumerable<KeyValuePair<T, DevicePropertyGrouping>> registrations)
            where T : IDeviceProperty
        {
            var categories = new List<CategorizedPropertyContainer<T>>();
            foreach (var registration in registrations)
            {
                var grouping = registration.Value;
                // The first registration seen for a category name sets its display name and sort
                // order; later registrations with other values for that name do not change them.
                var category = categories.FirstOrDefault(c => c.CategoryName == grouping.CategoryName);
                if (category == null)
                {
                    category = new CategorizedPropertyContainer<T>(grouping.CategoryName, grouping.CategoryDisplayName, grouping.CategorySortOrder);
                    categories.Add(category);
                }

                category.Add(grouping, registration.Key);
            }

            foreach (var group in categories.SelectMany(c => c.PropertyGroups))
            {
                // Add appends in registration order, so sorting runs only after all registrations.
                // OrderBy is stable, so properties with equal SortOrder keep their registration
                // order, and refilling the list keeps the same list object.
                var sorted = group.Properties.OrderBy(p => p.SortOrder).ToList();
                group.Properties.Clear();
                foreach (var property in sorted)
                {
                    group.Properties.Add(property);
                }
            }

            // Categories are sorted stably by sort order here; the groups inside each category are
            // already in order from Add.
            return categories.OrderBy(c => c.SortOrder).ToList();
        }
    }
}
