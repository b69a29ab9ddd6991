/*
 * Holds an image's bytes and file name; JSON carries the bytes as a Base64 string, while the hash
 * and size are computed from the bytes on each read.
 */
using Norrorel.Framework.Helpers;
using Norrorel.Framework.DomainObjectInterfaces;
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos
{
    public class Picture : IMetaModelObject
    {
        public Picture() { }

        public Picture(byte[] pictureBytes, string filename)
        {
            Image = pictureBytes;
            FileName = filename;
        }

        public int Id { get; set; }

        [JsonIgnore]
        public byte[] Image { get; set; }

        public string ImageAsBase64String
        {
            get => Image == null ? null : Convert.ToBase64String(Image);
            // Null maps to null in both directions, and a string that is not Base64 makes the
            // setter throw FormatException.
            set => Image = value == null ? null : Convert.FromBase64String(value);
        }

        [JsonIgnore]
        public string Md5Hash => HashHelper.GetMd5Hash(Image);

        [JsonIgnore]
        public int? SizeInBytes => Image?.Length;

        public string FileName { get; set; }
    }
}
