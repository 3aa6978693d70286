/// <summary>
/// Labelling choices: Default, the name only, the sub-name only, or no label.
/// </summary>
public enum RenderStrategy
{
    Default,
    NameOnly,
    SubNameOnly,
    NoLabel
}
