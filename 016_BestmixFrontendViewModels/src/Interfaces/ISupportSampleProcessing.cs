/*
 * Single async entry point for processing samples in an implementing view.
 */
namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface ISupportSampleProcessing
{
    Task ProcessSamples();
}
