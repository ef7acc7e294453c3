/*
 * Nullable flags for weld fitting verification and related prompts; null is a third state besides
 * on and off.
 */
namespace LanvaVo.Device
{
    public interface IVerifyWeldFitting
    {
        bool? VerifyWeldFitting { get; set; }

        bool? ForcedVerifyWeldFitting { get; set; }

        bool? PipeScrapeMessage { get; set; }

        bool? PowerSourceMessage { get; set; }

        bool? AlignerMessage { get; set; }
    }
}
