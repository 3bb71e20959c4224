// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Animations base classes that the
// app's own animations derive from.
namespace CommunityToolkit.Maui.Animations;

public abstract class BaseAnimation<T> : BindableObject where T : VisualElement
{
    protected BaseAnimation(uint defaultLength = 250)
    {
    }

    public abstract Task Animate(T view);
}

public abstract class BaseAnimation : BaseAnimation<VisualElement>
{
    protected BaseAnimation(uint defaultLength = 250) : base(defaultLength)
    {
    }
}
