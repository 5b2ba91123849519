/*
 * Plays a cube-rotation transition between two elements by painting them onto faces of a 3D cube.
 * Setting From or To calls PrepareFaces, which goes on only once both are set. It collects the
 * cube's GeometryModel3D faces, gives each a new diffuse and specular material, builds a
 * VisualBrush for From and then for To, and starts the RotationEffectNext storyboard. When the
 * storyboard completes, the brushes are taken off the faces and AnimationCompleted is raised.
 * Faces, brushes and both elements are then cleared, so each new transition needs From and To set
 * again.
 */
namespace TelriVio
{
	using BoardBaseClasses;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Media3D;

	public partial class Board3DControlTransition : BoardBaseControl
	{
		/// <summary>
		/// Raised from the storyboard's Completed handler, before the state is cleared and the
		/// panel hidden.
		/// </summary>
		public event RoutedEventHandler AnimationCompleted;

		private FrameworkElement m_From;
		private FrameworkElement m_To;

		public Board3DControlTransition()
		{
			InitializeComponent();
		}

		public FrameworkElement From
		{
			get
			{
				return m_From;
			}
			set
			{
				m_From = value;
				PrepareFaces();
			}
		}

		public FrameworkElement To
		{
			get
			{
				return m_To;
			}
			set
			{
				m_To = value;
				PrepareFaces();

			}
		}

		public bool IsRotating
		{
			get
			{
				return false;
				
			}
		}

		private void PrepareFaces()
		{
			if (m_From == null || m_To == null) { return; }

			FrameworkElement parentElement = (FrameworkElement)Parent;

			viewPort3D.Height = parentElement.ActualHeight / 2.5;
			viewPort3D.Width = parentElement.ActualWidth / 2.5;

			if (IsRotating) { return; }

			faces.Clear();
			brushes.Clear();

			// Extract the GemoetryModel3D modesl to manipulate on..
			foreach (Model3D model in cube.Children)
			{
				if (model is GeometryModel3D)
				{
					faces.Add((GeometryModel3D)model);
				}
			}

			for (int i = 0; i < faces.Count; i++)
			{
				
				MaterialGroup mG = (MaterialGroup)faces[i].Material;
				// Each face's Material must be a MaterialGroup. Its children are rebuilt so that
				// index 0 is always the diffuse layer that SetFaceVisual and story_Completed read.
				mG.Children.Clear();

				DiffuseMaterial coverDiffuse = new DiffuseMaterial();

				mG.Children.Add(coverDiffuse);
				SpecularMaterial specularMaterial = new SpecularMaterial(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBDBDB")), 64);

				mG.Children.Add(specularMaterial);
			}

			// The order matters: brushes[0] holds From and brushes[1] holds To, which are the
			// indexes RotateCube passes to SetFaceVisual.
			PrepareItemBrush(m_From);
			PrepareItemBrush(m_To);

			// Attach story event...
			((Storyboard)panel.FindResource("RotationEffectNext")).Completed -= new EventHandler(story_Completed);
			((Storyboard)panel.FindResource("RotationEffectNext")).Completed += new EventHandler(story_Completed);

			RotateCube(panel, ((Storyboard)panel.FindResource("RotationEffectNext")));
		}

		private void ShowItem()
		{
			panel.Visibility = Visibility.Hidden;
		}

		private void RotateCube(FrameworkElement sender, Storyboard story)
		{
			FrameworkElement parentElement = (FrameworkElement)Parent;

			double w = parentElement.ActualWidth;
			double h = parentElement.ActualHeight;

			// Face 0 shows From and face 3 shows To. In a 600 by 400 parent, each brush's Viewbox
			// becomes the rectangle 0,0,600,400, covering the whole element as sized in
			// PrepareItemBrush.
			SetFaceVisual(w, h, 0, 0);
			SetFaceVisual(w, h, 3, 1);

			panel.Visibility = Visibility.Visible;
			story.Begin(sender, true);
		}

		private void SetFaceVisual(double w, double h, int faceIndex, int itemIndex)
		{
			MaterialGroup mG = (MaterialGroup)faces[faceIndex].Material;
			DiffuseMaterial dM = (DiffuseMaterial)mG.Children[0];

			VisualBrush vB = (VisualBrush)brushes[itemIndex];
			vB.Viewbox = new Rect(0.0, 0.0, w, h);

			dM.Brush = vB;
		}

		private void story_Completed(object sender, EventArgs e)
		{

			foreach (GeometryModel3D gm3D in faces)
			{
				MaterialGroup mG = (MaterialGroup)gm3D.Material;
				DiffuseMaterial dM = (DiffuseMaterial)mG.Children[0];
				dM.ClearValue(DiffuseMaterial.BrushProperty);

			}

			if (AnimationCompleted != null)
				AnimationCompleted(this, new RoutedEventArgs());

			brushes.Clear();
			faces.Clear();
			m_To = null;
			m_From = null;
			ShowItem();
		}

		List<GeometryModel3D> faces = new List<GeometryModel3D>();
		ArrayList brushes = new ArrayList();

		private void PrepareItemBrush(FrameworkElement ti)
		{
			FrameworkElement parentElement = (FrameworkElement)Parent;
			ti.Height = parentElement.ActualHeight;
			ti.Width = parentElement.ActualWidth;
			VisualBrush vBrush = new VisualBrush(ti);
			// With absolute units, the Viewbox set in SetFaceVisual is read as device-independent
			// pixels rather than as a 0 to 1 fraction.
			vBrush.ViewboxUnits = BrushMappingMode.Absolute;
			brushes.Add(vBrush);
		}
	}
}
