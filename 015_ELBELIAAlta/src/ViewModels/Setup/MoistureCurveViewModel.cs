/*
 * Wraps a MoistureCurve for display, exposing its name, an active flag and a type label derived
 * from the curve's ScioCrop and M2GrainModel values. Equality and hashing follow the wrapped
 * curve, so two view models over equal curves compare equal and are treated as the same key in
 * hashed collections.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class MoistureCurveViewModel : ViewModelBase, IEquatable<MoistureCurveViewModel>, INotifyPropertyChanging
    {
        private bool _isActive;

        public MoistureCurveViewModel(MoistureCurve curve)
        {
            Curve = curve;
        }

        public MoistureCurve Curve { get; }

        public string TypeText
        {
            get
            {
                // A non-blank ScioCrop takes priority, so a curve with both a crop and a grain
                // model is labelled SCiO; a curve with neither gives an empty label.
                if (IsScio)
                    return "SCiO";

                if (IsM2Model)
                    return "M2.0";                    

                return string.Empty;
            }
        }

        public string Name { get { return Curve.Name; } }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                Set(ref _isActive, value);
                // Along with the change notification raised by Set, PropertyChanging is raised for
                // IsM2Model through this class's own event.
                RaisePropertyChanging("IsM2Model");
            }
        }

        public bool IsM2Model { get { return !IsScio && Curve.M2GrainModel != 0; } }

        public bool IsScio
        {
            get { return !string.IsNullOrWhiteSpace(Curve.ScioCrop); }
        }

        public bool Equals(MoistureCurveViewModel other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two view models are equal when their curves are equal by the curve's own Equals,
            // even if the view models are different instances.
            return Equals(Curve, other.Curve);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MoistureCurveViewModel) obj);
        }

        public override int GetHashCode()
        {
            // Hashes only the curve so that equal view models share a hash code; a null curve
            // hashes to 0.
            return (this.Curve != null ) ? Curve.GetHashCode() : 0;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        private void RaisePropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        public static bool operator ==(MoistureCurveViewModel left, MoistureCurveViewModel right)
        {
            // The static object.Equals handles null operands and otherwise calls the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(MoistureCurveViewModel left, MoistureCurveViewModel right)
        {
            return !Equals(left, right);
        }
    }
}
