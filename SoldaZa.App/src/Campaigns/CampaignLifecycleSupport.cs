/*
 * Copies an account session coordinator's identity, token, generation and status flags into an
 * immutable record, so later code compares plain values rather than the live coordinator. A null
 * coordinator gives null identity parts, generation 0 and all flags false.
 */
using System.Windows;

using SoldaZa.Presentation.Accounts;

namespace SoldaZa.App.Campaigns;

internal readonly record struct PromotionAccountIdentity(string? SessionId, Uri? Api, Uri? Site);

internal sealed record PromotionAccountState(
	PromotionAccountIdentity Identity,
	string? AccessToken,
	long Generation,
	bool HasSession = false,
	bool IsBusy = false,
	bool IsInteractive = false,
	bool IsRestorePending = false
) {
	/// <summary>
	/// Returns only the type name, so the access token and other members stay out of the record's
	/// default string form.
	/// </summary>
	public override string ToString() => nameof(PromotionAccountState);

	public static PromotionAccountState Capture(AccountSessionCoordinator? account) {
		PromotionAccountIdentity identity = new(
			account?.Session?.DesktopSessionId,
			account?.ApiOrigin,
			account?.SiteOrigin);
		string? accessToken = account?.Session?.AccessToken;
		long generation = account?.OperationGeneration ?? 0L;
		bool hasSession = account?.HasSession ?? false;
		bool isBusy = account?.IsBusy ?? false;
		bool isInteractive = account?.IsInteractive ?? false;
		// A pending restore counts only when the coordinator has not already failed with
		// SessionInvalid or RequestRejected.
		bool isRestorePending = account is not null
			&& account.IsSessionRestorePending
			&& account.Failure is not (
				AccountFailure.SessionInvalid
				or AccountFailure.RequestRejected);
		return new PromotionAccountState(
			identity,
			accessToken,
			generation,
			hasSession,
			isBusy,
			isInteractive,
			isRestorePending);
	}
}
