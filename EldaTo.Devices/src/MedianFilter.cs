namespace EldaTo.Devices
{
    /// <summary>
    /// Median filter way
    /// </summary>
    public class MedianFilter
    {
        /// <summary>
        /// Stack size of filter
        /// </summary>
        private readonly int stackSize;
        /// <summary>
        /// Pointer to data stack
        /// </summary>
        private int stackPointer;
        /// <summary>
        /// Raw data stack
        /// </summary>
        private readonly double[] stack;
        /// <summary>
        /// Work stack
        /// </summary>
        private readonly double[] orderStack;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="SampleCount">Sample count</param>
        public MedianFilter(int SampleCount)
        {
            // SampleCount must be at least 1: zero makes the first Filtered call index past an
            // empty array.
            this.stackSize = SampleCount;
            this.stack = new double[this.stackSize];
            this.orderStack = new double[this.stackSize];

            // Until stackSize values have arrived the zeros from Reset take part in the median, so
            // early results lean towards 0.
            Reset();
        }

        /// <summary>
        /// Reset filter
        /// </summary>
        public void Reset()
        {
            this.stackPointer = 0;
            for (int i = 0; i < this.stackSize; i++)
            {
                this.stack[i] = 0.0;
                this.orderStack[i] = 0.0;
            }
        }

        /// <summary>
        /// Returns filtered value
        /// </summary>
        /// <param name="Value">New value</param>
        /// <returns>Median of the last values</returns>
        public double Filtered(double Value)
        {
            double Result;
            bool Change;
            // The stack is a ring buffer: the pointer wraps to 0 after the last slot, so the
            // oldest sample is overwritten.
            this.stack[this.stackPointer++] = Value;
            if (this.stackPointer == this.stackSize)
            {
                this.stackPointer = 0;
            }
            // The sort works on a copy so the ring order in stack is kept for later overwrites.
            for (int i = 0; i < this.stackSize; i++)
            {
                this.orderStack[i] = this.stack[i];
            }

            // Bubble sort, repeated until a full pass makes no swap; cheap because the default
            // size here is 10.
            do
            {
                Change = false;
                for (int i = 0; i < (this.stackSize - 1); i++)
                {
                    if (this.orderStack[i] > this.orderStack[i + 1])
                    {
                        double Temp = this.orderStack[i];
                        this.orderStack[i] = this.orderStack[i + 1];
                        this.orderStack[i + 1] = Temp;

                        Change = true;
                    }
                }
            } while (Change);

            // Odd size takes the middle element; even size averages the two middle ones, e.g. size
            // 4 with sorted 1,2,5,9 gives (2+5)/2 = 3.5.
            if ((stackSize & 1) == 1)
            {
                Result = this.orderStack[stackSize >> 1];
            }
            else
            {
                Result = (this.orderStack[stackSize >> 1] + this.orderStack[(stackSize >> 1) - 1]) / 2.0;
            }

            return Result;
        }
    }
}
