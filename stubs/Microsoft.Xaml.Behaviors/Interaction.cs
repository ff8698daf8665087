// Stands in for Microsoft.Xaml.Behaviors.Interaction (Microsoft.Xaml.Behaviors.Wpf): the attached behaviors collection of an element (i:Interaction.Behaviors in XAML).
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
            behaviors.Attach(obj);
        }

        return behaviors;
    }
}
