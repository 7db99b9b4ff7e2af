namespace CADImport {
    using System;
    using System.Drawing;

    /// <summary>
    /// Every field, including matrix, insert and convertor, must be serializable for this instance
    /// to serialize.
    /// </summary>
    [Serializable()]
    public class CADIterate : ICloneable, IDisposable {
        /// <summary>
        /// Шаг по X
        /// Iteration step по X
        /// </summary>
        public float xScale;
        /// <summary>
        /// Шаг по Y 
        /// Iteration step по Y
        /// </summary>
        public float yScale;
        /// <summary>
        /// Матрица смещения.
        /// Shift matrix.
        /// </summary>
        public CADMatrix matrix;
        /// <summary>
        /// Insert, реальный, который будем выводить. В отличие от указателя в итераторе lastInsert.
        /// Insert, which will be output. Another pointer - - in the iterator lastInsert.
        /// </summary>
        public CADInsert insert;
        /// <summary>
        /// Перекрытые конвертор.
        /// Redefined convertor.
        /// </summary>
        public CADConverter convertor;
        /// <summary>
        /// Цвет!
        /// Color
        /// </summary>
        public Color color;
        /// <summary>
        /// Угол разворота.
        /// Angle of turn.
        /// </summary>
        public float angle;
        /// <summary>
        /// Доп.информация для разных объектов! Цвет блока, тип линии.
        /// Additional information for different objects! Color of unit, type of line.
        /// </summary>
        public int additional;
        public CADIterate() {
            // Created up front so Clone can always copy the matrix.
            matrix = new CADMatrix();
        }
        public object Clone() {
            CADIterate clone = new CADIterate();
            clone.xScale = this.xScale;
            clone.yScale = this.yScale;
            // The matrix is cloned so that transforming the copy for a nested block never changes
            // the parent's state.
            clone.matrix = (CADMatrix)this.matrix.Clone();
            // The insert is shared by reference, not copied; disposing either instance disposes
            // the same insert object.
            clone.insert = this.insert;
            clone.convertor = this.convertor;
            clone.color = this.color;
            clone.angle = this.angle;
            clone.additional = this.additional;
            return clone;
        }
        /// <summary>
        /// Only the insert is released here; matrix, convertor and the other fields are left
        /// untouched.
        /// </summary>
        public void Dispose() {
            CADConst.DisposeObject(insert);
            // Cleared after disposal so a second Dispose call does not release the insert again.
            insert = null;
        }
    }
}
