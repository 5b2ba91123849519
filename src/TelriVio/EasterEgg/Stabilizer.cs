/*
 * Rotates a given element in real time while Caps Lock is toggled, driven by readings from a
 * native accelerometer library. A background worker polls every 100 ms and marshals each update
 * onto the application dispatcher, where it sets the angle of a RotateTransform centered on the
 * element. Each worker captures a starting Y reading into a shared static field. If the sensor
 * call fails, that field holds Int32.MinValue and the angle follows the clock's seconds instead.
 * The loop ends when an update fails or the dispatcher call throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelriVio.EasterEgg
{
    public class Stabilizer
    {
        // the initial Y
        private static int m_StartingY;

        public static void InitStabilizer(FrameworkElement objectToStabilize)
        {
            try
            {
                // Replaces any existing RenderTransform; the update callback casts it back to
                // RotateTransform, so if something else replaces it later, the cast throws and the
                // loop stops.
                objectToStabilize.RenderTransform = new RotateTransform();

                var bw = new BackgroundWorker();
                bw.DoWork += stabilizerBw_DoWork;
                // Each call starts its own worker, and all of them read and overwrite the same
                // m_StartingY.
                bw.RunWorkerAsync(objectToStabilize);
            }
            catch (Exception ex)
            {

            }
        }

        private static void stabilizerBw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Captures the baseline reading on the worker thread before the loop starts.
                InitStabilizer();

                FrameworkElement fw = e.Argument as FrameworkElement;
                if (fw == null) return;

                while (true)
                {
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        Dispatcher d = Application.Current.Dispatcher;
                        // Invoke blocks the worker until the callback has run on the UI thread, so
                        // updates never pile up faster than the UI handles them.
                        var result = d.Invoke(DispatcherPriority.Normal,
                            new DispatcherOperationCallback(
                            delegate {

                                try
                                {
                                    // With Caps Lock off, the element is set upright but the loop
                                    // keeps running, so toggling it on again resumes the rotation.
                                    if (!Keyboard.IsKeyToggled(Key.Capital))
                                    {
                                       
                                        ((RotateTransform)fw.RenderTransform).Angle = 0;
                                        return true;
                                    }

                                    ((RotateTransform)fw.RenderTransform).CenterX = fw.ActualWidth / 2;
                                    ((RotateTransform)fw.RenderTransform).CenterY = fw.ActualHeight / 2;
                                    ((RotateTransform)fw.RenderTransform).Angle = GetAngle();
                                   
                                    return true;
                                }
                                catch (Exception ez)
                                {
                                    return false;
                                }
                            }), null);

                        // Stops the loop when the callback returned false after an exception, or
                        // returned anything other than a bool.
                        if (!(result is bool) || ((bool)result) == false) return;

                    }
                    catch (Exception xa) { return; }
                }
            }
            catch (Exception xr) { }

        }

        /// <summary>
        /// Initializes the stabilizer.
        /// </summary>
        private static void InitStabilizer()
        {
            try
            {
                APS.AccData accData = new APS.AccData();
                APS.ShockproofGetAccelerometerData(ref accData);
                m_StartingY = accData.y;
            }
            catch
            {
                // Int32.MinValue is the sentinel that makes GetAngle skip the sensor and use the
                // clock fallback.
                m_StartingY = Int32.MinValue;
            }
        }

        /// <summary>
        /// Gets the current top angle of the device
        /// </summary>
        /// <returns>the angle</returns>
        private static double GetAngle()
        {
            if (m_StartingY != Int32.MinValue)
            {
                try
                {
                    APS.AccData accData = new APS.AccData();
                    APS.ShockproofGetAccelerometerData(ref accData);

                    double dStartOffset = m_StartingY + 158;

                    // The denominator is always 158, so the ratio is the Y change over 158. A
                    // change of 79 gives 0.5, Asin gives π/6, and the method returns -30 degrees.
                    // A change larger than 158 in either direction gives a ratio outside [-1, 1],
                    // for which Math.Asin returns NaN.
                    double dResult = (accData.y - m_StartingY) / (dStartOffset - m_StartingY);

                    // calculate the arcsin
                    double dAngle = Math.Asin(dResult);

                    // calculate the angle
                    return ((dAngle * 180) / Math.PI) * -1;
                }
                catch { }
            }
            // Clock fallback, also reached when the sensor read throws: seconds times 6 sweeps a
            // full turn each minute, so 15 seconds gives 90 degrees.
            return DateTime.Now.Second * 6;
        }

        /// <summary>
        /// Rounds a non-negative value to the nearest multiple of five by adding 2 and dropping the
        /// remainder: 7 becomes 9 and then 5, and 8 becomes 10 and stays 10.
        /// </summary>
        public static int RoundToNearestFive(int num)
        {
            num += 2;
            return num - (num % 5);
        }

    }

    /// <summary>
    /// P/Invoke wrapper over the native sensor library; both imports fill a caller-allocated struct
    /// through a ref parameter.
    /// </summary>
    internal class APS
    {
        [DllImport("sensor.dll")]
        public static extern void ShockproofGetAccelerometerData(ref AccData accData);

        /// <summary>
        /// Provides the current status for the shock sensor
        /// </summary>
        /// <param name="shockStatus"></param>
        [DllImport("sensor.dll")]
        public static extern void ShockproofGetShockStatus(ref ShockStatus shockStatus);

        /// <summary>
        /// Possible status
        /// </summary>
        public enum Status
        {
            Running,
            Stopped,
            AutoIgnore,
            Undefined
        }

        /// <summary>
        /// Converts the error code to some status
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static Status convertStatusCode(int statusCode)
        {
            // Codes 0–4 map to Running, 8 and 9 to Stopped, and 13 to AutoIgnore; every other
            // code, including 5–7, 10–12 and negatives, is Undefined.
            if (statusCode >= 0 && statusCode <= 4)
                return Status.Running;
            else if (statusCode == 8 || statusCode == 9)
                return Status.Stopped;
            else if (statusCode == 13)
                return Status.AutoIgnore;

            return Status.Undefined;
        }

        /// <summary>
        /// Representation of the acceleration sensor data
        /// </summary>
        public struct AccData
        {
            /// <summary>
            /// Status of the sensor
            /// </summary>
            internal int status;

            /// <summary>
            /// Current x value
            /// </summary>
            internal short x;

            /// <summary>
            /// Current y value
            /// </summary>
            internal short y;
        }

        /// <summary>
        /// Representation of the shock status
        /// </summary>
        public struct ShockStatus
        {
            /// <summary>
            /// Status of the shock sensor
            /// </summary>
            internal int status;
        }
    }
}
