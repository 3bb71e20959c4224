// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Animations base classes that the
// app's own animations derive from.
namespace CommunityToolkit.Maui.Animations;

public abstract class BaseAnimation<T> : BindableObject where T : VisualElement
{
    public static readonly BindableProperty LengthProperty =
        BindableProperty.Create(nameof(Length), typeof(uint), typeof(BaseAnimation<T>), 250u);

    protected BaseAnimation(uint defaultLength = 250) => Length = defaultLength;

    /// <summary>Duration in milliseconds.</summary>
    public uint Length
    {
        get => (uint)GetValue(LengthProperty);
        set => SetValue(LengthProperty, value);
    }

    public abstract Task Animate(T view);
}

public abstract class BaseAnimation : BaseAnimation<VisualElement>
{
    protected BaseAnimation(uint defaultLength = 250) : base(defaultLength)
    {
    }
}
