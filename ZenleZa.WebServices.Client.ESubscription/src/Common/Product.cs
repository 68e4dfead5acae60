namespace ZenleZa.Common.Product;

/// <summary>
/// Products whose versions the e-Subscription service publishes.
/// </summary>
public enum Product
{
    Nexo
}
