namespace CADImport.FaceModule
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Drawing grid of a picture box. While it is active, CADImage rounds picked points to whole
    /// multiples of StepX and StepY (in drawing units). ClientRect is the client area of the
    /// control the grid was taken from.
    /// </summary>
    public class Grid
    {
        private bool isActive;
        private double stepX;
        private double stepY;
        private Rectangle clientRect;

        public Grid()
            : this(10.0, 10.0)
        {
        }

        public Grid(double stepX, double stepY)
        {
            this.StepX = stepX;
            this.StepY = stepY;
            this.clientRect = Rectangle.Empty;
        }

        public bool IsActive
        {
            get { return this.isActive; }
            set { this.isActive = value; }
        }

        /// <summary>
        /// The step must be positive: callers divide by it.
        /// </summary>
        public double StepX
        {
            get { return this.stepX; }
            set
            {
                if (value <= 0 || double.IsNaN(value) || double.IsInfinity(value))
                    throw new ArgumentOutOfRangeException("StepX");
                this.stepX = value;
            }
        }

        public double StepY
        {
            get { return this.stepY; }
            set
            {
                if (value <= 0 || double.IsNaN(value) || double.IsInfinity(value))
                    throw new ArgumentOutOfRangeException("StepY");
                this.stepY = value;
            }
        }

        public Rectangle ClientRect
        {
            get { return this.clientRect; }
            set { this.clientRect = value; }
        }
    }
}
