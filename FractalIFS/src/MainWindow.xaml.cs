/*
 * Hosts an OpenTK GLControl inside a WPF window and lets the user load, edit, save and render an
 * iterated function system in either a stochastic or a deterministic form. Ifs and Polygon data
 * come from XML through XmlSerializer, are handed to currentIFS, and every change follows the same
 * order: GenerateTransformsAndBuffers, then glControl.Refresh, which raises Paint to draw. The
 * view is held as a pan translation and a zoom factor, recombined into modelViewMatrix and
 * multiplied by projection each time one of them changes, and the product is pushed to
 * ShaderHelper. The mouse, resize and slider handlers all share these fields and the single
 * currentIFS instance, which comboBox1_SelectionChanged swaps out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Platform;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using IFSLib;

namespace FractalIFS
{
       /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// WinForms OpenGL surface, placed into windowsFormsHost1 in Window_Loaded; every redraw
        /// goes through its Refresh and Paint.
        /// </summary>
        private GLControl glControl = new GLControl();

        /// <summary>
        /// Uniform scale factor for the view, changed by the mouse wheel by a factor of
        /// zoomStrength per notch.
        /// </summary>
        private float zoomLevel = 1f;
        /// <summary>
        /// Multiplier per wheel step: 0.9 zooms out, and dividing by it (about 1.111) zooms in.
        /// </summary>
        private float zoomStrength = 0.9f;

        /// <summary>
        /// True only while the middle mouse button is held, enabling panning in mouseMove.
        /// </summary>
        private bool moving = false;
        /// <summary>
        /// Pixel position where the middle button was pressed; mouseMove measures drag offsets from
        /// it.
        /// </summary>
        private Vector3 start = new Vector3(0, 0, 0);

        /// <summary>
        /// Cached translation * Scale(zoomLevel); always rebuilt from translation and zoomLevel
        /// rather than updated in place.
        /// </summary>
        private Matrix4 modelViewMatrix = Matrix4.Identity;
        /// <summary>
        /// Accumulated pan; in OpenTK's row-vector convention it is applied before the zoom scale.
        /// </summary>
        private Matrix4 translation = Matrix4.Identity;
        /// <summary>
        /// Orthographic projection set on resize so the drawing keeps its aspect ratio; it stays
        /// Identity until windowsFormsHost1_SizeChanged runs.
        /// </summary>
        private Matrix4 projection = Matrix4.Identity;
        
        /// <summary>
        /// The active system renderer; replaced on every algorithm change and may be null before
        /// the combo box first fires.
        /// </summary>
        private AbstractIFS currentIFS;

        /// <summary>
        /// Guard flag: set just before slider1_ValueChanged writes the old value back, so the
        /// nested ValueChanged that write raises only clears the flag.
        /// </summary>
        private bool sliderValueChanged = false;

        /// <summary>
        /// Ctor that initializes the GUI and the fields
        /// </summary>
        public MainWindow()
        {          
            InitializeComponent();
        }

        #region Window
        /// <summary>
        /// This method is called when the MainWindow is loaded.
        /// Here we set everything that we need to be set after the MainWindow is initialized.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
            // Paint must be wired before the control is hosted and refreshed, because all drawing
            // happens in that handler.
            glControl.Paint += new System.Windows.Forms.PaintEventHandler(Paint);
               
            // Hosting the WinForms control in the WPF layout; the GL context becomes usable once
            // the control is created here.
            windowsFormsHost1.Child = glControl;

            //set eventhandler
            glControl.MouseWheel += new System.Windows.Forms.MouseEventHandler(mouseWheel);
            // Gives the control keyboard focus on hover so it receives MouseWheel events without a
            // click first.
            glControl.MouseEnter += new EventHandler(mouseEnter);
            glControl.MouseDown += new System.Windows.Forms.MouseEventHandler(mouseDown);
            glControl.MouseMove += new System.Windows.Forms.MouseEventHandler(mouseMove);
            glControl.MouseUp += new System.Windows.Forms.MouseEventHandler(mouseUp);

            // Setting the index raises SelectionChanged synchronously, which creates the initial
            // DeterministicIFS before the shader program is created on the next line.
            algorithmTypeBox.SelectedIndex = 1;
            ShaderHelper.CreateShaderProgram();

            //-- initialize transformation matrix to create an optimal starting situation
            translation = Matrix4.CreateTranslation(new Vector3(-0.5f, -0.5f, 0));
            // Moves the point (0.5, 0.5) to the origin before scaling, then combines it with the
            // current zoom of 1.
            modelViewMatrix = translation * Matrix4.Scale(zoomLevel);
            // Uses whatever projection is current at this point; windowsFormsHost1_SizeChanged
            // replaces it with an aspect-correct one.
            ShaderHelper.SetModelViewMatrix(modelViewMatrix * projection);

            // Forces a first Paint so the initial system appears without user input.
            glControl.Refresh();
            
        }
#endregion

        #region mouse stuff
        private void mouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the sign of the result is used: a delta of 120 gives 0.1 (zoom in, 1 / 0.9 ≈
            // 1.111), and -120 gives -0.1 (zoom out, times 0.9). A zero delta falls into the
            // zoom-in branch.
            float zoom = e.Delta / 120f/10f;
            if (zoom < 0)
                zoomLevel *= zoomStrength;
            else
                zoomLevel /= zoomStrength;

            // Rebuilt from scratch so the pan and zoom never compound inside modelViewMatrix
            // itself.
            modelViewMatrix = translation * Matrix4.Scale(zoomLevel);                        

            ShaderHelper.SetModelViewMatrix(modelViewMatrix * projection);            
            glControl.Refresh();
        }        

        private void mouseEnter(object sender, EventArgs e)
        {
            glControl.Focus();
        }

        private void mouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                // Panning is tied to the middle button only; the left and right buttons are
                // ignored here.
                moving = true;
                start = new Vector3(e.X, e.Y, 0);
            }            
        }

        private void mouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                moving = false;
                // Resetting start means a stale press point is never reused by the next drag.
                start = new Vector3(0, 0, 0);
            }
        }

        private void mouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {                        
            // start is not advanced between events, so each move event adds the whole offset since
            // the press. Holding the mouse 100 px to the right adds (-0.01, 0, 0) to translation
            // on every event, so the pan speeds up with distance from the press point.
            if (moving)
            {
                Vector3 current = new Vector3(e.X, e.Y, 0);
                Vector3 direction = Vector3.Subtract(current, start);
                // The X offset is negated and the Y offset kept, then both are scaled by 0.0001 to
                // map pixels to model units.
                direction = Vector3.Multiply(new Vector3(-direction.X, direction.Y, direction.Z), 0.0001f);
                // Multiplied onto the existing translation, so the pan accumulates across drags
                // and zoom changes.
                translation *= Matrix4.CreateTranslation(direction);               
                modelViewMatrix = translation * Matrix4.Scale(zoomLevel);

                ShaderHelper.SetModelViewMatrix(modelViewMatrix * projection);             
                glControl.Refresh();
            }
        }
        #endregion

        #region Draw & Recursion
        private void Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Depth is cleared too, so a previous frame never hides anything drawn in this one.
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit); 

            if (currentIFS != null)
            {
                currentIFS.Draw();
                // IsChecked is a nullable bool; comparing with true treats the indeterminate state
                // as unchecked.
                if (checkFixedPoints.IsChecked == true)
                    currentIFS.DrawFixpoints();
            }               

            // The control is double-buffered, so nothing appears until the buffers are swapped.
            glControl.SwapBuffers();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
          
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "Please select a valid IFS-Descriptor File";
            openFileDialog.Filter = "Xml Documents|*.xml";
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            { 
            FileStream fileStream = null;
             
                try
                {

                    fileStream = File.Open(openFileDialog.FileName, FileMode.Open);                   

                    // Reads the chosen file as an Ifs; XmlSerializer reports malformed content by
                    // throwing InvalidOperationException.
                    XmlSerializer serializer = new XmlSerializer(typeof(Ifs));
                    Ifs system = (Ifs)serializer.Deserialize(XmlReader.Create(fileStream));

                    fileStream.Close();

                    // The loaded system replaces the current one in place, keeping the chosen
                    // algorithm, and the grid is rebound to its matrix array.
                    currentIFS.System = system;
                    typeTextBox.Text = currentIFS.SystemName;
                    ifsGrid.ItemsSource = currentIFS.System.Matrices;
                    // Can throw InvalidOperationException, which shares the first catch branch
                    // with deserialization errors.
                    currentIFS.GenerateTransformsAndBuffers();

                }
                catch (Exception ae)
                {
                    // InvalidOperationException messages are shown as-is and the recursion depth
                    // is reset to 0. Any other failure, such as an unreadable file, gets a generic
                    // message.
                    if (ae is InvalidOperationException)
                    {
                        MessageBox.Show(ae.Message);
                        recursionSlider.Value = 0;
                    }
                    else
                    {
                        MessageBox.Show("Please select a valid ifs file.", "Invalid ifs file", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                finally
                {                    
                    // Covers the path where an exception happens before the Close call inside the
                    // try.
                    if (fileStream != null)
                        fileStream.Close();                   
                }

                glControl.Refresh();               
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Polygons apply only to the deterministic algorithm; in stochastic mode the button
            // does nothing.
            if (currentIFS is DeterministicIFS)
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = "Please select a valid Polygon descriptor file";
                openFileDialog.Filter = "Xml Documents|*.xml";
                System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string polyFileName = openFileDialog.FileName;
                    FileStream fileStream = null;
                    try
                    {
                        // The stream is passed by ref so the caller's finally can still close it
                        // if deserialization throws after the file is opened.
                        tryLoadPolygonFile(ref fileStream, polyFileName);
                        currentIFS.GenerateTransformsAndBuffers();
                    }
                    catch (Exception ae)
                    {
                        if (ae is InvalidOperationException)
                        {
                            MessageBox.Show(ae.Message);
                            recursionSlider.Value = 0;
                        }
                        else
                        {
                            MessageBox.Show("Please select a valid ifs file.", "Invalid ifs file", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    finally
                    {
                        if (fileStream != null)
                            fileStream.Close();
                    }

                    glControl.Refresh();
                }
            }
        }

        /// <summary>
        /// Opens and deserializes a Polygon and installs it on the current DeterministicIFS. The
        /// caller must have checked that currentIFS is a DeterministicIFS and must close fs.
        /// </summary>
        private void tryLoadPolygonFile(ref FileStream fs, string polyFileName)
        {
            fs = File.Open(polyFileName, FileMode.Open);
            XmlSerializer serializer = new XmlSerializer(typeof(Polygon));
            Polygon poly = (Polygon)serializer.Deserialize(XmlReader.Create(fs));   
            DeterministicIFS ifs = currentIFS as DeterministicIFS;
            // MaxCount is set from the slider before the polygon, so the depth is already in place
            // when the buffers are regenerated.
            ifs.MaxCount = (int)recursionSlider.Value;
            ifs.Polygon = poly;            
        }                
        
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!sliderValueChanged)
            {
                // Regeneration is only attempted once a polygon exists; without one, a slider move
                // just repaints.
                if (currentIFS != null && currentIFS is DeterministicIFS && (currentIFS as DeterministicIFS).Polygon != null)
                {
                    try
                    {
                        (currentIFS as DeterministicIFS).MaxCount = (int)recursionSlider.Value;
                        currentIFS.GenerateTransformsAndBuffers();
                    }
                    catch (InvalidOperationException ae)
                    {
                        // Assigning Value below raises ValueChanged again synchronously; the flag
                        // makes that nested call skip regeneration and clear the flag. For
                        // example, moving from 5 to 9 and failing restores 5 without a second
                        // attempt.
                        sliderValueChanged = true;
                        this.recursionSlider.Value = e.OldValue;
                        (currentIFS as DeterministicIFS).MaxCount = (int)e.OldValue;
                        MessageBox.Show(ae.Message);
                    }
                }
                glControl.Refresh();               
            }
            else
                sliderValueChanged = false;
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The decision is made on the ListBoxItem's text, which must be exactly "Stochastic"
            // or "Deterministic".
            string selectedItem = (algorithmTypeBox.SelectedValue as ListBoxItem).Content as string;

            Ifs ifs = null;

            if (currentIFS != null)
            {
                // The loaded Ifs is kept before disposal so switching algorithms keeps the user's
                // matrices.
                ifs = currentIFS.System;
                currentIFS.Dispose();
                currentIFS = null;
                GC.Collect();
            }

            if (selectedItem == "Stochastic")
            {
                currentIFS = new StochasticIFS();
                stochaGrid.Visibility = Visibility.Visible;
                deterGrid.Visibility = Visibility.Hidden;
                currentIFS.GenerateTransformsAndBuffers();
            }
            else if (selectedItem == "Deterministic")
            {
                currentIFS = new DeterministicIFS();
                stochaGrid.Visibility = Visibility.Hidden;
                deterGrid.Visibility = Visibility.Visible;
            }

            // On the first call ifs is still null, so the new renderer starts with no system.
            currentIFS.System = ifs;
            currentIFS.GenerateTransformsAndBuffers();
            glControl.Refresh();
        }

        private void ifsGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // CellEditEnding fires before the edited value is written to the bound IfsMatrix.
            // Queuing at Background priority lets the commit finish before the buffers are
            // rebuilt.
            this.Dispatcher.BeginInvoke(new Action(tryGenerateBuffers),System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Rebuilds and repaints, reporting any failure in a message box instead of letting it
        /// reach the dispatcher.
        /// </summary>
        private void tryGenerateBuffers()
        {
            try
            {
                currentIFS.GenerateTransformsAndBuffers();                
                glControl.Refresh();
            }
            catch (Exception ae)
            {
                MessageBox.Show(ae.Message);
            }
        }
        #endregion
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            if (currentIFS != null && currentIFS.System != null)
            {
                IfsMatrix[] temp = currentIFS.System.Matrices;
                // Array.Resize allocates a new array and copies the old entries, so 3 matrices
                // become 4 and the new last slot receives a fresh IfsMatrix.
                Array.Resize(ref temp, temp.Length + 1);
                temp[temp.Length - 1] = new IfsMatrix();
                currentIFS.System.Matrices = temp;
                // Rebinding is needed because the grid still points at the old array instance.
                ifsGrid.ItemsSource = currentIFS.System.Matrices;
                tryGenerateBuffers();
            }
            else if (currentIFS != null && currentIFS.System == null)
            {
                // With no system yet, a new Ifs is created holding a single default matrix.
                currentIFS.System = new Ifs();
                currentIFS.System.Matrices = new IfsMatrix[] { new IfsMatrix() };
                ifsGrid.ItemsSource = currentIFS.System.Matrices;
                tryGenerateBuffers();
            }
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, so nothing is removed then.
            if (currentIFS != null && currentIFS.System != null && ifsGrid.SelectedIndex > -1)
            {
                if (currentIFS.System.Matrices.Length != 0)
                {
                    List<IfsMatrix> tempList = currentIFS.System.Matrices.ToList();
                    // Removal goes through a List because arrays have no RemoveAt; the result is
                    // turned back into an array for Matrices.
                    tempList.RemoveAt(ifsGrid.SelectedIndex);
                    currentIFS.System.Matrices = tempList.ToArray();
                    ifsGrid.ItemsSource = currentIFS.System.Matrices;
                    currentIFS.GenerateTransformsAndBuffers();
                    glControl.Refresh();
                }                
                else
                    MessageBox.Show("Nothing to delete!");
            }
        }

        private void pointY_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentIFS != null && currentIFS is StochasticIFS)
            {
                float newValue = 0;
                Vector4 start = (currentIFS as StochasticIFS).StartingVertex;
                // Text that doesn't parse, including a half-typed number, leaves the starting
                // vertex unchanged.
                if (float.TryParse(pointY.Text, out newValue))
                {                    
                   (currentIFS as StochasticIFS).StartingVertex = new Vector4(start.X, newValue, start.Z, start.W);
                   currentIFS.GenerateTransformsAndBuffers();
                   glControl.Refresh();                   
                }
            }
        }

        private void pointX_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentIFS != null && currentIFS is StochasticIFS)
            {
                float newValue = 0;
                Vector4 start = (currentIFS as StochasticIFS).StartingVertex;
                if (float.TryParse(pointX.Text, out newValue))
                {                    
                    (currentIFS as StochasticIFS).StartingVertex = new Vector4(newValue, start.Y, start.Z, start.W);
                    currentIFS.GenerateTransformsAndBuffers();
                    glControl.Refresh();
                }
            }
        }

        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentIFS != null && currentIFS is StochasticIFS)
            {                
                (currentIFS as StochasticIFS).MaxIterations = (int)slider2.Value;
                currentIFS.GenerateTransformsAndBuffers();
                glControl.Refresh();
            }

        }

        private void checkFixedPoints_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox state is read in Paint, so a repaint is all that is needed for both
            // Checked and Unchecked.
            glControl.Refresh();
        }

        private void checkFixedPoints_Unchecked(object sender, RoutedEventArgs e)
        {
            glControl.Refresh();
        }                

        private void windowsFormsHost1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the GL viewport matched to the control's pixel size after every resize.
            GL.Viewport(0, 0, glControl.Width, glControl.Height);
            modelViewMatrix = translation * Matrix4.Scale(zoomLevel);
            // The shorter side always spans one unit. For 800×600, aspect = 1.333 and the view is
            // 1.333 wide by 1 high; for 600×800 it is 1 wide by 1.333 high. The depth range is -1
            // to 10.
            if (glControl.Width > glControl.Height)
            {
                float aspect = ((float)glControl.Width) / glControl.Height;
                projection = Matrix4.CreateOrthographic(aspect, 1, -1, 10);
            }
            else
            {
                float aspect = ((float)glControl.Height) / glControl.Width;
                projection = Matrix4.CreateOrthographic(1, aspect, -1, 10);
            }
            ShaderHelper.SetModelViewMatrix(modelViewMatrix * projection);
            glControl.Refresh();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "Xml Documents|*.xml";
            saveFileDialog.FileName = "Unnamed.xml";
            // The save dialog is shown before checking for a system, so the user picks a file even
            // when there is nothing to save.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileStream fileStream = null;
                if (currentIFS != null && currentIFS.System != null)
                {
                    try
                    {
                        // FileMode.Create truncates an existing file of the same name.
                        fileStream = File.Open(saveFileDialog.FileName, FileMode.Create);
                        XmlSerializer serializer = new XmlSerializer(typeof(Ifs));
                        serializer.Serialize(fileStream, currentIFS.System);
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("Error while saving file.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    finally
                    {
                        if (fileStream != null)
                            fileStream.Close();
                    }
                }
                else
                    MessageBox.Show("Please load an ifs first!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The name is copied when the text box loses focus, not on each keystroke.
            if (currentIFS != null && currentIFS.System != null)
                currentIFS.System.Name = typeTextBox.Text;
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            if (currentIFS != null)
            {
                // Resets to an empty system with zero matrices rather than null, so the add and
                // delete buttons keep working on it.
                currentIFS.System = new Ifs();
                currentIFS.System.Matrices = new IfsMatrix[0];
                ifsGrid.ItemsSource = currentIFS.System.Matrices;                
                // Setting the sliders raises their ValueChanged handlers only when the value
                // actually changes, and those handlers regenerate and repaint for the matching
                // algorithm.
                slider2.Value = 0;
                recursionSlider.Value = 0;
            }
        }
    }
}
