/*
 * Produces Poisson-disc samples. SampleRegion resets the grid, places one point at the centre of
 * dimensions, then repeatedly picks a random active point and tries up to sampleRetries candidates
 * around it. An accepted candidate goes into the grid, the sample list and the active list, while
 * a point whose tries all fail leaves the active list, and sampling ends when none remain.
 * CheckGridAround decides acceptance against the grid, and sine and cosine tables shared by all
 * instances supply the random directions.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Tools
{
    /// <summary>
    /// Spreads points at least minDistance apart over dimensions. It uses a grid whose cells have
    /// side minDistance, and each cell holds at most one sample.
    /// </summary>
    public class Poisson
    {
        public float minDistance = 1;
        public int sampleRetries = 10;
        public Vector2 dimensions;

        public ulong seed = 0;

        List<Vector2> samples = new List<Vector2>();
        List<Vector2> active = new List<Vector2>();
        Vector2[,] grid;

        /// <summary>
        /// The tables hold 720 steps of half a degree each; index 180, for example, is 90 degrees.
        /// </summary>
        private static int AmountPreCalc = 720;
        private static float[] CalcSin;
        private static float[] CalcCos;

        public Vector2[,] Grid { get => grid; set => grid = value; }

        private RandomNumberGenerator random;
        private int dimensionX;
        private int dimensionY;

        public List<Vector2> SampleRegion()
        {
            if (CalcSin == null)
                PreCalc();

            bool sampled = false;
            int index;
            Vector2 current;
            Vector2 next = Vector2.Zero;

            ResetData();

            // If dimensions are smaller than minDistance on either axis the grid has no cells,
            // this insert fails, active stays empty and the result is an empty list.
            InsertInGrid(new Vector2(dimensions.X / 2, dimensions.Y / 2));

            random = new RandomNumberGenerator();
            // A seed of 0 leaves the generator's own seed unchanged; a nonzero seed with the same
            // settings repeats the same samples.
            if (seed != 0)
                random.Seed = seed;
            //start sampling
            while (active.Count != 0)
            {
                index = random.RandiRange(0, active.Count - 1);
                current = active[index];

                for (int k = 0; k < sampleRetries; k++)
                {
                    // Candidates lie in the ring from minDistance to twice minDistance around the
                    // current point, in one of the 720 precomputed directions.
                    float mag = random.RandfRange(minDistance, minDistance * 2);
                    var direction = new Vector2(0.0f, mag);
                    direction = RotateVector(direction);

                    next = current + direction;

                    GetGridIndex(next, out int xIndex, out int yIndex);

                    sampled = CheckGridAround(xIndex, yIndex, next);

                    if (sampled)
                    {
                        break;
                    }
                }

                if (sampled)
                    InsertInGrid(next);
                else active.RemoveAt(index);
            }

            // The returned list is the instance's own, and the next SampleRegion or ResetData call
            // clears it.
            return samples;
        }

        /// <summary>
        /// Checks the 3x3 cells around the candidate and rejects it if any is out of bounds or
        /// within minDistance, or if its own cell is taken. A zero vector marks an empty cell.
        /// </summary>
        public bool CheckGridAround(int xStart, int yStart, Vector2 sample)
        {
            // Cells cover only whole multiples of minDistance: with dimensions 10 by 7 and
            // minDistance 2 the grid is 5 by 3, so candidates with Y from 6 up to 7 are rejected
            // here.
            if (xStart >= 0 && xStart < dimensionX && yStart >= 0 && yStart < dimensionY)
            {
                // The cell side equals minDistance, so any point within minDistance of the
                // candidate lies in one of these nine cells.
                for (int x = xStart - 1; x <= xStart + 1; x++)
                {
                    int y = yStart - 1;
                    while (y <= yStart + 1)
                    {
                        if (x >= 0 && x < dimensionX && y >= 0 && y < dimensionY)
                        {
                            var pGrid = grid[x, y];
                            if (pGrid.X != 0 || pGrid.Y != 0)
                            {
                                var xDiff = pGrid.X - sample.X;
                                var yDiff = pGrid.Y - sample.Y;

                                var distSqr = xDiff * xDiff + yDiff * yDiff;
                                var distance = (float)Math.Sqrt(distSqr);
                                if (distance <= minDistance || (x == xStart && y == yStart))
                                    return false;
                            }
                        }
                        y++;
                    }
                }
                return true;
            }
            return false;
        }

        private Vector2 RotateVector(Vector2 currentDirection = new ())
        {
            var dir = currentDirection;

            float x = currentDirection.X;
            float y = currentDirection.Y;

            var randomAngle = random.RandiRange(0, AmountPreCalc - 1);
            var cos = CalcCos[randomAngle];
            var sin = CalcSin[randomAngle];

            // Rotating (0, mag) by the table angle gives (-sin·mag, cos·mag).
            dir.X = cos * x - sin * y;
            dir.Y = sin * x + cos * y;

            return dir;
        }

        private bool InsertInGrid(Vector2 sample)
        {
            GetGridIndex(sample, out int xIndex, out int yIndex);

            if (xIndex >= 0 && xIndex < dimensionX && yIndex >= 0 && yIndex < dimensionY)
            {
                // The cell is empty: CheckGridAround rejects a candidate whose cell is taken, since
                // the cell's diagonal exceeds minDistance.
                grid[xIndex, yIndex] = sample;
                samples.Add(sample);
                active.Add(sample);
                return true;
            }
            return false;
        }

        private void GetGridIndex(Vector2 pos, out int x, out int y)
        {
            x = Mathf.FloorToInt(pos.X / minDistance);
            y = Mathf.FloorToInt(pos.Y / minDistance);
        }

        public void ResetData()
        {
            // Floors the cell counts and allocates a fresh grid, whose default zero vectors mark
            // every cell empty.
            dimensionX = Mathf.FloorToInt(dimensions.X / minDistance);
            dimensionY = Mathf.FloorToInt(dimensions.Y / minDistance);

            Grid = new Vector2[dimensionX, dimensionY];

            active.Clear();
            samples.Clear();
        }

        static void PreCalc()
        {
            CalcSin = new float[AmountPreCalc];
            CalcCos = new float[AmountPreCalc];

            for (int i = 0; i < AmountPreCalc; i++)
            {
                var rad = Mathf.DegToRad(i / (float)AmountPreCalc * 360);
                CalcSin[i] = Mathf.Sin(rad);
                CalcCos[i] = Mathf.Cos(rad);
            }
        }
    }
}
