/*
 * Defines the points in time at which conditional actions are checked, as objects identified by an
 * integer Id. A static cache keyed by Id holds the eight built-in points, plus any point that is
 * registered or given a non-empty display name. GetEvaluationPoints copies the cache and lets
 * FetchEvaluationPoints subscribers edit that copy before it is returned. Equality and hashing use
 * only the Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;

namespace ELBELIA.ConditionalActionPlugin
{
    public abstract class EvaluationPoint
    {
        private string _displayName;
        /// <summary>
        /// This field must stay above the static point properties. Static initializers run in
        /// textual order, and each point's constructor reads this dictionary, which would otherwise
        /// still be null.
        /// </summary>
        private static readonly Dictionary<int, EvaluationPoint> CachedEvaluationPoints = new Dictionary<int, EvaluationPoint>();

        public abstract void Initialize(ConditionalActionAttachment conditionalActionPlugin,
            IConditionalActionStatement statement);

        protected EvaluationPoint(int id)
        {
            Id = id;
            // If a point with this Id is already cached, its name is copied here, and the
            // DisplayName setter then replaces the cached entry with this instance.
            if (CachedEvaluationPoints.ContainsKey(id))
            {
                DisplayName = CachedEvaluationPoints[id].DisplayName;
            }
        }

        public int Id { get; }

        public static DefaultEvaluationPoint BeforePlotCompletes { get; } =
            new DefaultEvaluationPoint(0, Properties.Resources.Plot_is_completing) { SortOrder = 5 };

        public static DefaultEvaluationPoint AfterPlotCompletes { get; } =
            new DefaultEvaluationPoint(1, Properties.Resources.Plot_completed) { SortOrder = 6 };

        public static DefaultEvaluationPoint OnPlotStart { get; } =
            new DefaultEvaluationPoint(2, Properties.Resources.Plot_is_starting) { SortOrder = 1 };

        public static DefaultEvaluationPoint BeforeCycleCompletes { get; } =
            new DefaultEvaluationPoint(3, Properties.Resources.Cycle_is_completing) { SortOrder = 4 };

        public static DefaultEvaluationPoint AfterCycleCompletes { get; } =
            new DefaultEvaluationPoint(4, Properties.Resources.Cycle_completed) { SortOrder = 5 };

        public static DefaultEvaluationPoint OnCycleStart { get; } =
            new DefaultEvaluationPoint(5, Properties.Resources.Cycle_is_starting) { SortOrder = 2 };

        public static DefaultEvaluationPoint OnEnterPress { get; } =
            new DefaultEvaluationPoint(6, Properties.Resources.On_ENTER_press) { SortOrder = 0 };

        public static DefaultEvaluationPoint BeforeSubCycleCompletes { get; } = new DefaultEvaluationPoint(7, Resource.EvaluationPointToStringConverter_Convert_Before_sub_cycle_evac) { SortOrder = 3 };

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                // A later instance with the same Id replaces the earlier one. A null or empty name
                // leaves the cache unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    CachedEvaluationPoints[Id] = this;
                }
            }
        }

        /// <summary>
        /// Controls the order in which evaluation points will appear in the UI.
        /// </summary>
        public int? SortOrder { get; set; }

        protected bool Equals(EvaluationPoint other)
        {
            return Id == other.Id;
        }

        protected bool Equals(int other)
        {
            return Id == other;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // A boxed int is compared with the Id, so point.Equals(3) is true for Id 3.
            if (obj is int)
            {
                var other = (int)obj;
                return Equals(other);
            }
            // Points of different runtime types are never equal, even when their Ids match.
            if (obj.GetType() != GetType()) return false;
            return Equals((EvaluationPoint)obj);
        }

        public override int GetHashCode()
        {
            // Stays consistent with Equals, since both use only the Id.
            return Id;
        }

        #region Static Methods

        public static event EventHandler<EvaluationPointsEventArgs> FetchEvaluationPoints;

        private static void RaiseFetchEvaluationPoints(EvaluationPointsEventArgs e)
        {
            FetchEvaluationPoints?.Invoke(null, e);
        }

        public static List<EvaluationPoint> GetEvaluationPoints()
        {
            // The list is a copy, so handlers may add, remove or reassign entries without changing
            // the cache.
            var args = new EvaluationPointsEventArgs(CachedEvaluationPoints.Values.ToList());
            RaiseFetchEvaluationPoints(args);
            return args.EvaluationPoints;
        }

        public static EvaluationPoint GetEvaluationPoint(int evaluationPointId)
        {
            // First throws InvalidOperationException when no point has this Id.
            return GetEvaluationPoints().First(p => p.Id == evaluationPointId);
        }

        public static T Register<T>(T point) where T : EvaluationPoint
        {
            // Unlike the DisplayName setter, this stores the point whatever its name and
            // overwrites any point with the same Id.
            CachedEvaluationPoints[point.Id] = point;
            return point;
        }

        #endregion
    }
}
