/*
 * Reference card for the current single-tap control: it only recolours its action label by stage
 * and shows no ambient effects.
 */
using System.Windows;
using System.Windows.Controls;
using SoldaZa.App.Controls;

namespace SoldaZa.App.BoostWorkshop;

/// <summary>
/// Reference card: the current single-tap interaction, without ambient effects.
/// </summary>
public partial class CurrentBoostReference : BoostVariantControl
{
    public CurrentBoostReference()
    {
        InitializeComponent();
    }

    protected override void ApplyStage(BoostWorkshopStage previous, BoostWorkshopStage stage, bool animate)
    {
        // Ready gets the plain action text colour. Every other stage gets the bright accent.
        ActionLabel.Foreground = stage == BoostWorkshopStage.Ready
            ? WorkshopPalette.ActionText
            : WorkshopPalette.AccentBright;
    }

    /// <summary>
    /// Ambient effects are never wanted, so UpdateAmbient has nothing to do.
    /// </summary>
    protected override bool WantsAmbient(BoostWorkshopStage stage) => false;

    protected override void UpdateAmbient(bool run, BoostWorkshopStage stage)
    {
    }
}
