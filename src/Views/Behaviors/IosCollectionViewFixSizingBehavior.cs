namespace ObsaLia.Views.Behaviors;

/// <summary>
/// Marks the collection views whose sizing needs fixing on iOS; the app ships for Android, where
/// a CollectionView sizes itself, so the behavior adds nothing there.
/// </summary>
public class IosCollectionViewFixSizingBehavior : Behavior<CollectionView>
{
}
