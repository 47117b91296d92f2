/*
 * Smooths sequences of values with fixed symmetric convolution kernels. Each LinearFilter stores
 * the centre weight and one side and normalises them at construction. Apply runs the kernel in
 * place over a float array or a list of doubles, shrinking and renormalising the window near both
 * ends so no index leaves the data.
 */
using System.Linq;
using System;
using System.Collections.Generic;


namespace com.evritra.rallazo.pil.model
{
	// enum Filter is declared once, in Filter.cs.

	class LinearFilter {

		/// <summary>
		/// Indexes FILTER by the enum's numeric value, so the order of the table must match the
		/// values of Filter.
		/// </summary>
		public static LinearFilter Get(Filter id){
			return FILTER[(int)id];
		}


		protected Filter mFilter;
		protected float[] mWeight;
		protected int mLength;
		
		/// <summary>
		/// weight[0] is the centre tap and each later entry is used on both sides, so the sum is
		/// the centre plus twice the rest; the array is scaled in place so that this sum is 1.
		/// Example: 17, 12, -3 gives 17 + 2*(12 - 3) = 35, so the weights become 17/35, 12/35 and
		/// -3/35.
		/// </summary>
		private LinearFilter(Filter filter, float[] weight){
			mFilter = filter;
			mLength = weight.Count();
			mWeight = weight;
			
			float total = weight[0];
			for (int i = 1; i < mLength; ++i){
				total += 2.0f * weight[i];
			}
			float fac = 1.0f / total;
			for (int i = 0; i < mLength; ++i){
				mWeight[i] *= fac;
			}
		}
		
		public static readonly LinearFilter[] FILTER = {
			new LinearFilter(Filter.NONE, new float[]{
				1.0f}),
			new LinearFilter(Filter.GAUSSIAN_5, new float[]{
				0.5351392f, 0.19155316f, 0.035877228f}),
			new LinearFilter(Filter.GAUSSIAN_11, new float[]{
                0.19795297f, 0.1733138f, 0.11814154f, 0.064504854f, 0.02902761f, 0.011035718f}),
            new LinearFilter(Filter.SAVITZKY_GOLAY_5,new float[] {
                17f,12f,-3f}),
            new LinearFilter(Filter.SAVITZKY_GOLAY_11,new float[] {
                89f,84f,69f,44f,9f,-36f})
		};

		
		public void Apply(float[] floatArray){
			if (mFilter == Filter.NONE) return;
			
			int length = floatArray.Count();
            // Reads come from this copy, so values already smoothed in this pass never feed later
            // outputs.
            float[] orgArray = (float[])floatArray.Clone();

			float total, value;
			// Example: a kernel of 3 weights over 10 values gives half_start 2 and half_end 7, so
			// indices 0-1 and 7-9 use a cut window and 2-6 use the full one; with 0 values every
			// loop is skipped.
			int half_start = Math.Min(mLength - 1, length / 2);
			int half_end = Math.Max(length - mLength, length / 2);
			
			/// first half / 2
			for (int i=0; i < half_start; ++i){
				// Only offsets that fit on both sides are used, so the result is divided by the
				// sum of the weights actually taken; at i = 0 the output equals the input.
				total = mWeight[0];
				value = orgArray[i] * mWeight[0];
				for (int j=1; j<=i; ++j){
					value += (orgArray[i-j] + orgArray[i+j]) * mWeight[j];
					total += 2.0f * mWeight[j];
				}
				floatArray[i] = value / total;
			}
			
			for (int i=half_start; i < half_end; ++i){
				value = orgArray[i] * mWeight[0];
				for (int j=1; j<mLength; ++j){
					value += (orgArray[i-j] + orgArray[i+j]) * mWeight[j];
				}
				// The full window already sums to 1, so no division is needed.
				floatArray[i] = value;
			}
			
			/// last half / 2
			for (int i=half_end; i<length; ++i){
				total = mWeight[0];
				value = orgArray[i] * mWeight[0];
				for (int j=1; j<length-i; ++j){
					value += (orgArray[i-j] + orgArray[i+j]) * mWeight[j];
					total += 2.0f * mWeight[j];
				}
				floatArray[i] = value / total;
			}
		}

        /// <summary>
        /// Runs the same three-region pass as the float overload and writes the results back into
        /// the list.
        /// </summary>
        public void Apply(List<double> lst)
        {
            if (mFilter == Filter.NONE) return;

            int length = lst.Count;
            double[] orgArray = new double[length];
            
            // This is OK since order of ElementAt is the qsame each time IE is traversed
            for (int i = 0; i < length; i++)
            {
                orgArray[i] = lst.ElementAt(i);
            }

            double total, value;
            int half_start = Math.Min(mLength - 1, length / 2);
            int half_end = Math.Max(length - mLength, length / 2);

            /// first half / 2
            for (int i = 0; i < half_start; ++i)
            {
                total = mWeight[0];
                value = orgArray[i] * mWeight[0];
                for (int j = 1; j <= i; ++j)
                {
                    value += (orgArray[i - j] + orgArray[i + j]) * mWeight[j];
                    total += 2.0f * mWeight[j];
                }
                lst[i] = value / total;
            }

            for (int i = half_start; i < half_end; ++i)
            {
                value = orgArray[i] * mWeight[0];
                for (int j = 1; j < mLength; ++j)
                {
                    value += (orgArray[i - j] + orgArray[i + j]) * mWeight[j];
                }
                lst[i] = value;
            }

            /// last half / 2
            for (int i = half_end; i < length; ++i)
            {
                total = mWeight[0];
                value = orgArray[i] * mWeight[0];
                for (int j = 1; j < length - i; ++j)
                {
                    value += (orgArray[i - j] + orgArray[i + j]) * mWeight[j];
                    total += 2.0f * mWeight[j];
                }
                lst[i] = value / total;
            }
        }    
	}
}
