/// <summary>
/// Contract for a component that plays an animation chosen by state name.
/// </summary>
public interface IAnimationController
{
    void Animate(string stateName);
}
