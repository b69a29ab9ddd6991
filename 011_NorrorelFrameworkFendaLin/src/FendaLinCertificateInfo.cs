/*
 * Describes a certificate by its file path and expiration date.
 */
using System;

namespace Norrorel.Framework.FendaLin;

public record FendaLinCertificateInfo(string Path, DateOnly ExpirationDate);
