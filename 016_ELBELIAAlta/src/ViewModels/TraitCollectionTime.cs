/*
 * Selects when traits are collected: before harvest, after it, or both.
 */
namespace ELBELIA.Alta.ViewModels
{
    public enum TraitCollectionTime
    {
        Both,
        PreHarvest,
        PostHarvest
    }
}
