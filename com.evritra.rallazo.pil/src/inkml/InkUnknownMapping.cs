/*
 * Copies values between two trace formats by matching channels by name, with no scaling. Transform
 * and BackTransform build the same map from each source-format channel position to the column
 * holding that channel in the other format. They then copy in opposite directions over every row
 * of sourcePoints.
 */
namespace com.evritra.rallazo.pil.inkml
{
	/// <summary>
	/// Mapping ignoring the trace format of the trace to be drawn. Therefore, the transformation is same as linear mapping.
	/// </summary>
	internal class InkUnknownMapping : InkMapping
	{

		public InkUnknownMapping()
		{
		}

		public InkUnknownMapping(InkInk ink) : base(ink)
		{
		}

		internal override InkMapping.Type GetType()
		{
			return InkMapping.Type.UNKOWN;
		}

		internal override bool IsInvertible()
		{
			return true;
		}


		internal override void Transform(double[,] sourcePoints, double[,] points, InkTraceFormat sourceFormat, InkTraceFormat targetFormat)
		{
			// Example: source channels (Y, X) and target (X, Y) give map [1, 0], so source column
			// 0 lands in target column 1. Target columns with no matching source channel keep
			// their old values.
			int[] map = new int[sourceFormat.GetChannelCount()];
			int idx = 0;
			foreach (InkChannel c in sourceFormat)
			{
				map[idx++] = targetFormat.IndexOf(c.GetName());
			}

			for (idx = 0; idx < sourcePoints.GetLength(0); ++idx)
			{
				for (int channel = 0; channel < map.Length; ++channel)
				{
					points[idx, map[channel]] = sourcePoints[idx, channel];
				}
			}
		}

		internal override void BackTransform(double[,] sourcePoints, double[,] points, InkTraceFormat canvasFormat, InkTraceFormat sourceFormat)
		{
			int[] map = new int[sourceFormat.GetChannelCount()];
			int idx = 0;
			foreach (InkChannel c in sourceFormat)
			{
				map[idx++] = canvasFormat.IndexOf(c.GetName());
			}

			// The row count comes from sourcePoints, so points needs at least as many rows.
			for (idx = 0; idx < sourcePoints.GetLength(0); ++idx)
			{
				for (int channel = 0; channel < map.Length; ++channel)
				{
					sourcePoints[idx, channel] = points[idx, map[channel]];
				}
			}
		}
	}
}
