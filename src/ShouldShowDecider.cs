/// <summary>
/// Veto hook: VisibilityChecker hides its marker when a check finds ShouldShow returning false.
/// </summary>
public interface ShouldShowDecider
{
    bool ShouldShow();
}
