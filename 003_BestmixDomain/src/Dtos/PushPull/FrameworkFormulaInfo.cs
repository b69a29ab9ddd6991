/*
 * Pairs a framework formula Id with an optional master Guid. Both are set by the constructor and
 * stay writable afterwards.
 */
using System;

namespace Bestmix.Domain.Dtos.PushPull;

public class FrameworkFormulaInfo
{
    public FrameworkFormulaInfo(int frameworkFormulaId, Guid? frameworkFormulaMasterGuid)
    {
        FrameworkFormulaId = frameworkFormulaId; 
        FrameworkFormulaMasterGuid = frameworkFormulaMasterGuid; 
    }

    public int FrameworkFormulaId { get; set; }
    public Guid? FrameworkFormulaMasterGuid { get; set; }
}
