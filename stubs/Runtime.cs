// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime): only the members CP_Load calls.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a method as a command; the host finds it by its global name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>The run-time class of a database object, known here by its DXF name.</summary>
    public sealed class RXClass
    {
        internal RXClass(string dxfName)
        {
            DxfName = dxfName;
        }

        public string DxfName { get; }
    }
}
