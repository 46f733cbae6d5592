/*
 * Picks either the Full or the Head mascot variant.
 */
namespace SoldaZa.App.Controls;

public enum AssistantMascotVariant { Full, Head }
