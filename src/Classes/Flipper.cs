/*
 * Plays a flip-in animation. A flat 3D quad textured with a snapshot image is built in the main
 * window's viewport, the camera is placed so the quad fills the view, and the quad is grown from
 * its right edge while it swings about a vertical axis. BuildModel must run before the transforms
 * are attached because Flip works on the model3D that BuildModel stores. When the rotation
 * finishes, the regular grid is shown again, the viewport is collapsed and the shower and shadow
 * windows are updated.
 */
using MetroSidebarLib;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace MetroSidebar.Classes
{
    public class Flipper
    {
        /// <summary>
        /// Set by each BuildModel call and read by Flip, which replaces its Transform; it refers to
        /// the most recently built quad.
        /// </summary>
        public static GeometryModel3D model3D;

        public static void BuildModel(Size size, ImageSource img)
        {
            // Clearing first leaves only this one quad and its light in the viewport, however
            // often a flip is started.
            App._mainWindow.viewport3D.Children.Clear();

            ImageBrush imgBrush = new ImageBrush(img);

            MeshGeometry3D mesh = new MeshGeometry3D();
            // The quad is centred on the origin in the z = 0 plane; a 280 x 800 size gives corners
            // at x = ±140 and y = ±400.
            double width = size.Width / 2;
            double height = size.Height / 2;
            mesh.Positions.Add(new Point3D(-width, -height, 0));
            mesh.Positions.Add(new Point3D(width, -height, 0));
            mesh.Positions.Add(new Point3D(width, height, 0));
            mesh.Positions.Add(new Point3D(-width, height, 0));

            // Both triangles wind counter-clockwise when seen from +Z, so their front faces point
            // at the camera, which sits on the positive Z side.
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(3);

            // Image V runs downward while 3D Y runs upward, so the bottom corners take V = 1 and
            // the picture appears upright.
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(0, 0));

            DiffuseMaterial mat = new DiffuseMaterial(imgBrush);
            model3D = new GeometryModel3D();
            model3D.Geometry = mesh;
            model3D.Material = mat;

            Model3DGroup group3D = new Model3DGroup();
            group3D.Children.Add(model3D);
            // A white ambient light shows the image brush at its own colours, without shading.
            group3D.Children.Add(new AmbientLight(Colors.White));

            ModelVisual3D im3D = new ModelVisual3D();
            im3D.Content = group3D;

            App._mainWindow.viewport3D.Children.Add(im3D);
        }

        public static void PositionCamera(Size size)
        {
            // Calculate the camera's distance from the page:
            double width = size.Width / 2;

            // Half the width over tan(22.5°) is the distance at which a 45-degree horizontal field
            // of view spans exactly the quad's width; for width 280 that is 140 / 0.4142 ≈ 338.
            // The camera is also moved 16 units to the right, so the quad appears 16 units left of
            // centre.
            double distance = width / Math.Tan(degToRad(22.5));
            // Position the camera:
            App._mainWindow.cam3D.Position = new Point3D(16, 0, distance);
            // LookDirection defaults to pointing straight
            // ahead (0,0,-1), so don't bother to set it.
            App._mainWindow.viewport3D.Width = size.Width;
            App._mainWindow.viewport3D.Height = size.Height;
        }

        public static double degToRad(double deg)
        {
            // Converts degrees to radians; 22.5 gives π/8 ≈ 0.3927.
            return (deg / 180.0) * Math.PI;
        }

        public static void Flip(Size size, ImageSource img)
        {
            BuildModel(size, img);
            PositionCamera(size);

            Transform3DGroup group = new Transform3DGroup();

            // Scaling about x = Width/2, the quad's right edge, keeps that edge fixed while ScaleX
            // grows, so the image opens leftward from it.
            ScaleTransform3D scaleTransform = new ScaleTransform3D(new Vector3D(1, 1, 1), new Point3D(size.Width / 2, 0, 0));
            AxisAngleRotation3D rotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
            RotateTransform3D rotateTransform = new RotateTransform3D(rotation, new Point3D(size.Width / 2 - 16, 0, 0));
            group.Children.Add(scaleTransform);
            group.Children.Add(rotateTransform);
            model3D.Transform = group;

            // This base value keeps the quad zero-wide during the 100 ms BeginTime delay, before
            // the grow animation takes over.
            scaleTransform.ScaleX = 0;

            // Both animations wait 100 ms; the scale reaches 1 at 300 ms and the angle goes from
            // -40 to 0 by 500 ms. Both are eased out with exponent 6, so most of the motion
            // happens early.
            DoubleAnimation growAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(200))) { BeginTime = TimeSpan.FromMilliseconds(100) };
            DoubleAnimation rotateAnimation = new DoubleAnimation(-40, 0, new Duration(TimeSpan.FromMilliseconds(400))) { BeginTime = TimeSpan.FromMilliseconds(100) };
            ExponentialEase ease = new ExponentialEase();
            ease.EasingMode = EasingMode.EaseOut;
            ease.Exponent = 6;
            growAnimation.EasingFunction = ease;
            rotateAnimation.EasingFunction = ease;
            // Completion is tied to the longer rotation, so the swap back happens after both
            // animations have ended.
            rotateAnimation.Completed += delegate
            {
                App._mainWindow.main_grd.Visibility = Visibility.Visible;
                App._mainWindow.viewport3D.Visibility = Visibility.Collapsed;
                App._showerWindow._isShown = true;
                App._showerWindow._canHide = true;
                App._showerWindow.HideShower();
                // A zero-length 0-to-0 animation holds ScaleX at 0, replacing the finished grow
                // animation, which would otherwise keep holding 1.
                DoubleAnimation newGrowAnimation = new DoubleAnimation(0, 0, new Duration(TimeSpan.FromMilliseconds(0)));
                scaleTransform.BeginAnimation(ScaleTransform3D.ScaleXProperty, newGrowAnimation);
                WindowActivationHelper._isAnimating = false;
                App._shadowW.ShowShadow();
            };
            // Cleared while the flip runs and set back to true in the Completed handler before
            // HideShower is called.
            App._showerWindow._canHide = false;
            App._mainWindow.main_grd.Visibility = Visibility.Collapsed;
            App._mainWindow.viewport3D.Visibility = Visibility.Visible;
            scaleTransform.BeginAnimation(ScaleTransform3D.ScaleXProperty, growAnimation);
            rotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, rotateAnimation);
        }
    }
}
