/*
 * Boost workshop stages run from Ready to Active, and gears are Off, Boost and Ultra.
 */
namespace SoldaZa.App.BoostWorkshop;

public enum BoostWorkshopStage { Ready, Waiting, Applying, Active }
public enum BoostGear { Off, Boost, Ultra }
