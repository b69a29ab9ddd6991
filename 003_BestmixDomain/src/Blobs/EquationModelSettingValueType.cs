/*
 * Single-member enum whose only value, 0, is EquationModelBlobValueReference.
 */
namespace Bestmix.Domain.Blobs;

public enum EquationModelSettingValueType
{
    EquationModelBlobValueReference
}
