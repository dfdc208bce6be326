/*
 * Serializable data holder for an image crop. It keeps two parallel sets of sizes and crop-mask
 * positions: decimal Display values and integer Natural values. It has no conversion logic, so
 * callers must keep the two sets consistent.
 */
using System;

namespace Garmerio.Models
{
    [Serializable]
    public class SfImageCrop
    {
        /// <summary>
        /// Stored as given; nothing in this class uses it to scale the other values.
        /// </summary>
        public decimal RemPixels { get; set; }

        public decimal DisplayHeight { get; set; }
        public decimal DisplayWidth { get; set; }
        public decimal DisplayCropMaskTop { get; set; }
        public decimal DisplayCropMaskLeft { get; set; }
        public decimal DisplayCropMaskHeight { get; set; }
        public decimal DisplayCropMaskWidth { get; set; }

        public int NaturalHeight { get; set; }
        public int NaturalWidth { get; set; }
        public int NaturalCropMaskTop { get; set; }
        public int NaturalCropMaskLeft { get; set; }
        public int NaturalCropMaskHeight { get; set; }
        public int NaturalCropMaskWidth { get; set; }

    }
}
