namespace Bestmix.Domain.Dtos.Labeling
{
    using Norrorel.Framework.Blobs;
    using Newtonsoft.Json;

    /// <summary>
    /// Information regarding label library.
    /// </summary>
    public class LabelLibraryInfo
    {
        /// <summary>
        /// Gets or sets the library identifier.
        /// </summary>
        /// <value>
        /// The library identifier.
        /// </value>
        [JsonProperty(PropertyName = "LibId")]
        public int LibraryId { get; set; }

        /// <summary>
        /// Gets or sets the type of the library.
        /// </summary>
        /// <value>
        /// The type of the library.
        /// </value>
        [JsonProperty(PropertyName = "LibType")]
        public string LibraryTypeName { get; set; }

        /// <summary>
        /// Gets or sets the library code.
        /// </summary>
        /// <value>
        /// The library code.
        /// </value>
        [JsonProperty(PropertyName = "LibCode")]
        public string LibraryCode { get; set; }

        /// <summary>
        /// Gets or sets the library description.
        /// </summary>
        /// <value>
        /// The library description.
        /// </value>
        [JsonProperty(PropertyName = "LibDesc")]
        public LabelLocaleValues LibraryDescription { get; set; }

        /// <summary>
        /// Gets or sets the text content.
        /// </summary>
        /// <value>
        /// The text content.
        /// </value>
        [JsonProperty(PropertyName = "Txt")]
        public LabelLocaleValues TextContent { get; set; }

        /// <summary>
        /// Gets or sets the field list code.
        /// </summary>
        /// <value>
        /// The field list code.
        /// </value>
        [JsonProperty(PropertyName = "FLCode")]
        public string FieldListCode { get; set; }

        /// <summary>
        /// Gets or sets the picture identifier.
        /// </summary>
        /// <value>
        /// The picture identifier.
        /// </value>
        [JsonProperty(PropertyName = "PicId")]
        public int? PictureId { get; set; }

        /// <summary>
        /// Gets or sets the picture bytes.
        /// </summary>
        /// <value>
        /// The picture bytes.
        /// </value>
        [JsonProperty(PropertyName = "PicBytes")]
        public byte[] PictureBytes { get; set; }
    }
}
