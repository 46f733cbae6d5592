/*
 * A failed promotion is classed as network, storage, unavailable or invalid response.
 */
namespace SoldaZa.Campaigns;

internal enum PromotionFailure
{
    Network,
    Storage,
    Unavailable,
    InvalidResponse
}
