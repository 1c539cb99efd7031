/*
 * Models the reactive signals an ad network exposes while it shows content (blocking UI input with
 * or without a spinner, muting game sound, pausing a timer) and merges several such sets into one.
 * The fold extension combines a list field by field: UI states through or, where a spinner request
 * outranks a plain block, and both booleans through anyOf.
 */
namespace com.beltelor.ObroVia.AdNetworks {
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using LORVARELLib.Reactive;

	public struct AdNetworkSignals : IEquatable<AdNetworkSignals> {
		/// <summary>
		/// All three signals are constant: input stays enabled, sound on, timer running.
		/// </summary>
		public static readonly AdNetworkSignals empty = new AdNetworkSignals(
			disableUiInput: RxVal.cached(DisableUIInput.False),
			disableGameSound: RxVal.cached(false),
			pauseTimer: RxVal.cached(false)
		);

		/// <summary>
		/// One reactive value drives both sound and timer, so they switch together while UI input
		/// is never blocked.
		/// </summary>
		public static AdNetworkSignals disableSoundsAndPauseTimer(IRxVal<bool> pause) => new AdNetworkSignals(
			disableUiInput: RxVal.cached(DisableUIInput.False),
			disableGameSound: pause,
			pauseTimer: pause
		);

		public enum DisableUIInput : byte {
			False = 0, WithSpinner = 1, WithoutSpinner = 2
		}

		public readonly IRxVal<DisableUIInput> disableUiInput;
		public readonly IRxVal<bool> disableGameSound;
		public readonly IRxVal<bool> pauseTimer;

		public AdNetworkSignals(IRxVal<DisableUIInput> disableUiInput, IRxVal<bool> disableGameSound, IRxVal<bool> pauseTimer) {
			this.disableUiInput = disableUiInput;
			this.disableGameSound = disableGameSound;
			this.pauseTimer = pauseTimer;
		}

		public override string ToString() =>
			$"AdNetworkSignals(disableUiInput: {disableUiInput}, disableGameSound: {disableGameSound}, pauseTimer: {pauseTimer})";

		public override int GetHashCode() {
			unchecked {
				var hashCode = 0;
				// Multiplying by 397 before each XOR makes field order matter; unchecked lets
				// overflow wrap instead of throwing.
				hashCode = (hashCode * 397) ^ (this.disableUiInput == null ? 0 : this.disableUiInput.GetHashCode());
				hashCode = (hashCode * 397) ^ (this.disableGameSound == null ? 0 : this.disableGameSound.GetHashCode());
				hashCode = (hashCode * 397) ^ (this.pauseTimer == null ? 0 : this.pauseTimer.GetHashCode());
				return hashCode;
			}
		}

		/// <summary>
		/// Calls Equals on this instance's fields directly, so unlike GetHashCode it needs them
		/// non-null.
		/// </summary>
		public bool Equals(AdNetworkSignals other) =>
			this.disableUiInput.Equals(other.disableUiInput) &&
			this.disableGameSound.Equals(other.disableGameSound) &&
			this.pauseTimer.Equals(other.pauseTimer);

		public override bool Equals(object obj) {
			if (ReferenceEquals(obj, null)) return false;
			return obj is AdNetworkSignals && Equals((AdNetworkSignals) obj);
		}

		public static bool operator ==(AdNetworkSignals left, AdNetworkSignals right) => left.Equals(right);
		public static bool operator !=(AdNetworkSignals left, AdNetworkSignals right) => !left.Equals(right);
	}

	public static class AdNetworkSignalsExts {
		/// <summary>
		/// The Aggregate seed False means an empty set of UI states combines to False.
		/// </summary>
		public static AdNetworkSignals fold(this IList<AdNetworkSignals> signals) =>
			new AdNetworkSignals(
				signals.Select(s => s.disableUiInput).traverse(allStates =>
					allStates.Aggregate(AdNetworkSignals.DisableUIInput.False, (s1, s2) => s1.or(s2))
				),
				signals.Select(s => s.disableGameSound).anyOf(),
				signals.Select(s => s.pauseTimer).anyOf()
			);

		/// <summary>
		/// Priority is WithSpinner, then WithoutSpinner, then False: WithoutSpinner or WithSpinner
		/// gives WithSpinner, and argument order never changes the result.
		/// </summary>
		public static AdNetworkSignals.DisableUIInput or(this AdNetworkSignals.DisableUIInput s1, AdNetworkSignals.DisableUIInput s2) {
			const AdNetworkSignals.DisableUIInput Spinner = AdNetworkSignals.DisableUIInput.WithSpinner;
			const AdNetworkSignals.DisableUIInput NoSpinner = AdNetworkSignals.DisableUIInput.WithoutSpinner;
			const AdNetworkSignals.DisableUIInput False = AdNetworkSignals.DisableUIInput.False;

			return
				s1 == Spinner || s2 == Spinner ? Spinner
				: s1 == NoSpinner || s2 == NoSpinner ? NoSpinner
				: False;
		}

		/// <summary>
		/// True for both blocking modes, spinner or not.
		/// </summary>
		public static bool isDisabled(this AdNetworkSignals.DisableUIInput state) => state != AdNetworkSignals.DisableUIInput.False;
	}
}
