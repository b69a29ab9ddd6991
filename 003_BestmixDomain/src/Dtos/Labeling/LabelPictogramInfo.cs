namespace Bestmix.Domain.Dtos.Labeling
{
    using Norrorel.Framework.Blobs;

    /// <summary>
    /// Information about pictograms used in labeling.
    /// </summary>
    public class LabelPictogramInfo
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the code text.
        /// </summary>
        /// <value>
        /// The code text.
        /// </value>
        public string CodeText { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public LabelLocaleValues Description { get; set; }

        /// <summary>
        /// Gets or sets the index sort criteria.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the pictogram identifier.
        /// </summary>
        /// <value>
        /// The pictogram identifier.
        /// </value>
        public int? PictogramId { get; set; }

        /// <summary>
        /// The picture bytes.
        /// </summary>
        /// <value>
        /// The picture.
        /// </value>
        public byte[] PictogramSvg { get; set; }
    }
}
