/*
 * Smooths a stream of readings by keeping the latest StackSize values in a ring buffer and, for
 * every new value, sorting a copy and returning the mean of what remains after the lowest and
 * highest ignorableSampleCount entries are trimmed. Reset zeroes the buffer, so until it has been
 * filled once, the unfilled zeros take part in the sort and pull results toward zero.
 */
using System;

namespace EldaTo.Hardware.Drivers {
    #region MedianFilter
    public class MedianFilter {
        #region Internals

        public readonly int StackSize;
        private int ignorableSampleCount;
        private int stackIndex;
        private double[] stack;
        private double[] orderStack;

        #endregion

        public MedianFilter(int SampleCount) {
            if ((SampleCount < 5) || (SampleCount > 200)) {
                throw new Exception("Sample count can't be less than 5 or more than 200.");
            }
            this.StackSize = SampleCount;
            // One tenth of the samples is dropped at each end, never fewer than one: 5 to 19
            // samples drop 1, 25 drop 2, and 200 drop 20.
            this.ignorableSampleCount = SampleCount / 10;
            if (this.ignorableSampleCount < 1) {
                this.ignorableSampleCount = 1;
            }
            this.stack = new double[this.StackSize];
            this.orderStack = new double[this.StackSize];
            this.Reset();
        }

        /// <summary>
        /// Resets the filter and clears what it has sampled.
        /// </summary>
        public void Reset() {
            this.stackIndex = 0;
            for (int i = 0; i < this.StackSize; i++) {
                this.stack[i] = 0;
                this.orderStack[i] = 0;
            }
        }

        /// <summary>
        /// Returns the filtered value corrected by the most extreme samples.
        /// </summary>
        public double Filtered(double Value) {
            bool swapped;
            double result;

            // Put Value into orderer stack and save it in history stack
            this.stack[this.stackIndex++] = Value;
            // Wraps so the oldest value is the next one overwritten.
            if (this.stackIndex == this.StackSize) {
                this.stackIndex = 0;
            }
            for (int i = 0; i < this.StackSize; i++) {
                this.orderStack[i] = this.stack[i];
            }

            // Order orderStack with bubble sort
            do {
                swapped = false;
                // Passes repeat until one makes no swap, which leaves ascending order; the cost
                // grows with the square of StackSize on every call.
                for (int i = 0; i < this.StackSize - 1; i++) {
                    if (this.orderStack[i] > this.orderStack[i + 1]) {
                        double dt = this.orderStack[i];
                        this.orderStack[i] = this.orderStack[i + 1];
                        this.orderStack[i + 1] = dt;
                        swapped = true;
                    }
                }
            } while (swapped);

            // Calculate average of middle samples and return it
            result = 0;
            for (int i = this.ignorableSampleCount; i < this.StackSize - this.ignorableSampleCount; i++) {
                result += this.orderStack[i];
            }
            // With 10 samples the sum covers sorted indices 1 to 8 and is divided by 8; the
            // divisor stays positive for every size the constructor accepts.
            return result / (this.StackSize - this.ignorableSampleCount * 2);
        }

    }
    #endregion

} //namespace
