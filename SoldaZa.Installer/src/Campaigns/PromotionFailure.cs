/*
 * Lists the four kinds of failure that promotion code can report.
 */
namespace SoldaZa.Campaigns;

internal enum PromotionFailure { Network, Storage, Unavailable, InvalidResponse }
