/*
 * Supplies description and message text without any resource lookup: every key passes straight
 * back out of GetString, so each constant's own value is the text shown. SRDescriptionAttribute
 * routes its key through GetString before handing it to DescriptionAttribute, and the
 * three-argument GetString formats a name with an attribute-value pair.
 */
using System;

/// <summary>
/// AttributeTargets.All lets this description be placed on any kind of member or type.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
sealed class SRDescriptionAttribute : System.ComponentModel.DescriptionAttribute
{
    /// <summary>
    /// Because GetString returns its argument unchanged, the Description property ends up equal to
    /// the constant passed in.
    /// </summary>
    public SRDescriptionAttribute(string description) : base(SR.GetString(description))
    {
    }
}
static class SR
{
    public const string DescriptionNotifyIcon = "NotifyIcon";
    public const string NotifyIconBalloonTipTextDescr = "NotifyIconBalloonTipText";
    public const string NotifyIconBalloonTipIconDescr = "NotifyIconBalloonTipIcon";
    public const string NotifyIconBalloonTipTitleDescr = "NotifyIconBalloonTipTitle";
    public const string NotifyIconOnBalloonTipClickedDescr = "NotifyIconOnBalloonTipClicked";
    public const string NotifyIconOnBalloonTipClosedDescr = "NotifyIconOnBalloonTipClosedDescr";
    public const string NotifyIconOnBalloonTipShownDescr = "NotifyIconOnBalloonTipShownDescr ";
    public const string ControlOnClickDescr = "ControlOnClick";
    public const string ControlOnDoubleClickDescr = "ControlOnDoubleClick";
    public const string NotifyIconMouseClickDescr = "NotifyIconMouseClick";
    public const string NotifyIconMouseDoubleClickDescr = "NotifyIconMouseDoubleClick";
    public const string ControlOnMouseDownDescr = "ControlOnMouseDown";
    public const string ControlOnMouseMoveDescr = "ControlOnMouseMove";
    public const string ControlOnMouseUpDescr = "ControlOnMouseUp";
    public const string NotifyIconMenuDescr = "NotifyIconMenu";
    public const string NotifyIconIconDescr = "NotifyIconIcon";
    public const string NotifyIconTextDescr = "NotifyIconText";
    public const string NotifyIconVisDescr = "NotifyIconVis";
    public const string ControlTagDescr = "ControlTag";
    public const string CommandIdNotAllocated = "CommandIdNotAllocated";
    public const string CatBehavior = "Behavior";
    public const string CatData = "Data";
    public const string CatAppearance = "Appearance";
    public const string CatAction = "Action";
    public const string CatMouse = "Mouse";
    /// <summary>
    /// Unlike the key-style names above, these values are already readable sentences.
    /// </summary>
    public const string TrayIcon_TextTooLong = "TrayIcon text too long";
    public const string InvalidArgument = "Invalid argument";
    public const string NotifyIconEmptyOrNullTipText = "NotifyIcon empty or null tip text";
    /// <summary>
    /// Returns name unchanged, so a null name yields null.
    /// </summary>
    public static string GetString(string name)
    {
        return name;
    }

    /// <summary>
    /// For example, ("Invalid argument", "x", "5") gives "Invalid argument x = 5"; any null part
    /// concatenates as an empty string.
    /// </summary>
    public static string GetString(string name, string attr, string value)
    {
        return name + " " + attr + " = " + value;
    }
}
