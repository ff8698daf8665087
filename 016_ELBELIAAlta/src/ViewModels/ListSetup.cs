/*
 * Serializable pair of left and right widths, both stored as strings.
 */
#nullable enable
using System;
using System.Xml.Serialization;

namespace ELBELIA.Alta.ViewModels;

[Serializable]
public struct ListSetup
{
    public string LeftWidth;
    public string RightWidth;
}
