/*
 * Values for when an object triggers; each shown building uses OnApproach.
 */
namespace App.Utils
{
    public enum TriggerType
    {
        Permanently,
        OnApproach,
    }
}
