/*
 * Paints a non-interactive backdrop of drifting dots, with lines between pairs that are close
 * together. A DispatcherTimer tick moves the nodes, bounces them off the edges and invalidates the
 * visual. OnRender then paints a radial glow, the links and the nodes, in that order. IsActive
 * selects brighter palettes, a shorter frame interval, faster motion and a faster pulse. The timer
 * runs only while the control is loaded, visible, not suspended, client-area animation is on and
 * high contrast is off. The node count follows the area, and a resize rescales the existing
 * positions instead of starting over.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SoldaZa.App.Controls;

public sealed class NeuralMeshBackground : FrameworkElement {
	/// <summary>
	/// One node per 13,500 square units of area; for example, 600x450 = 270,000 gives 20 nodes,
	/// which is clamped up to 24.
	/// </summary>
	private const double AreaPerNode = 13500.0;
	private const int MinimumNodeCount = 24;
	private const int MaximumNodeCount = 96;
	private const double LinkSpacingFactor = 1.45;
	/// <summary>
	/// Number of entries in every pen and brush palette; index 0 is the faintest and index 6 the
	/// strongest.
	/// </summary>
	private const int PaletteSteps = 7;
	private static readonly TimeSpan ActiveFrameInterval = TimeSpan.FromMilliseconds(40.0);
	private static readonly TimeSpan IdleFrameInterval = TimeSpan.FromMilliseconds(80.0);
	/// <summary>
	/// Every palette is frozen when it is created, which lets these static arrays be shared by all
	/// instances.
	/// </summary>
	private static readonly Pen[] ActiveLinkPens = CreatePens(Color.FromRgb(48, 190, 214), 0.30);
	private static readonly Pen[] IdleLinkPens = CreatePens(Color.FromRgb(84, 96, 101), 0.150);
	private static readonly Brush[] ActiveNodeBrushes = CreateBrushes(Color.FromRgb(76, 219, 227), 0.920);
	private static readonly Brush[] ActiveGlowBrushes = CreateBrushes(Color.FromRgb(48, 190, 214), 0.190);
	private static readonly Brush[] IdleNodeBrushes = CreateBrushes(Color.FromRgb(123, 139, 144), 0.480);
	private static readonly Brush[] IdleGlowBrushes = CreateBrushes(Color.FromRgb(84, 96, 101), 0.090);
	private static readonly Brush ActiveFieldBrush = CreateFieldBrush(Color.FromArgb(20, 48, 190, 214));
	private static readonly Brush IdleFieldBrush = CreateFieldBrush(Color.FromArgb(7, 84, 96, 101));
	public static readonly DependencyProperty IsActiveProperty
		= DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(NeuralMeshBackground), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnIsActiveChanged));

	public static readonly DependencyProperty IsAnimationSuspendedProperty
		= DependencyProperty.Register(nameof(IsAnimationSuspended), typeof(bool), typeof(NeuralMeshBackground), new FrameworkPropertyMetadata(false, OnIsAnimationSuspendedChanged));

	private readonly DispatcherTimer _animationTimer;
	/// <summary>
	/// The fixed seed makes the sequence of random positions, speeds and phases the same from run
	/// to run.
	/// </summary>
	private readonly Random _random = new(0x4D414D42);
	private bool _nodesInitialized;
	private bool _systemParametersSubscribed;
	/// <summary>
	/// Zero means there is no previous frame, so the next tick only records the time.
	/// </summary>
	private long _lastFrameTimestamp;
	private double _elapsedSeconds;
	private MeshNode[] _nodes = [];

	public NeuralMeshBackground() {
		IsHitTestVisible = false;
		SnapsToDevicePixels = false;
		// Background priority lets ticks wait behind input and layout work.
		_animationTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher) {
			Interval = IdleFrameInterval
		};
		_animationTimer.Tick += OnAnimationTick;
		Loaded += OnLoaded;
		Unloaded += OnUnloaded;
		IsVisibleChanged += OnIsVisibleChanged;
	}

	public bool IsActive {
		get => (bool)GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	public bool IsAnimationSuspended {
		get => (bool)GetValue(IsAnimationSuspendedProperty);
		set => SetValue(IsAnimationSuspendedProperty, value);
	}

	protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
		base.OnRenderSizeChanged(sizeInfo);
		// A zero previous dimension would make ScaleNodes divide by zero, so that case starts a
		// fresh layout instead.
		if (!_nodesInitialized
			|| sizeInfo.PreviousSize.Width <= 0.0
			|| sizeInfo.PreviousSize.Height <= 0.0) {
			InitializeNodes();
		}
		else if (RenderSize.Width > 0.0 && RenderSize.Height > 0.0) {
			ScaleNodes(sizeInfo.PreviousSize);
			AdjustNodeBudget();
		}

		InvalidateVisual();
	}

	protected override void OnRender(DrawingContext drawingContext) {
		base.OnRender(drawingContext);
		if (SystemParameters.HighContrast || RenderSize.Width <= 0.0 || RenderSize.Height <= 0.0) {
			return;
		}

		if (!_nodesInitialized) {
			InitializeNodes();
		}

		drawingContext.DrawRectangle(
			IsActive ? ActiveFieldBrush : IdleFieldBrush,
			null,
			new Rect(RenderSize));
		DrawLinks(drawingContext);
		DrawNodes(drawingContext);
	}

	private static void OnIsActiveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
		var background = (NeuralMeshBackground)dependencyObject;
		background._animationTimer.Interval = background.IsActive ? ActiveFrameInterval : IdleFrameInterval;
		// Clearing the timestamp makes the next tick a time-recording frame only.
		background._lastFrameTimestamp = 0L;
		background.InvalidateVisual();
	}

	private void OnLoaded(object sender, RoutedEventArgs e) {
		if (!_systemParametersSubscribed) {
			// SystemParameters.StaticPropertyChanged is a static event, so the handler is removed
			// in OnUnloaded; the flag stops a repeated Loaded from subscribing twice.
			SystemParameters.StaticPropertyChanged += OnSystemParametersChanged;
			_systemParametersSubscribed = true;
		}

		// Each load builds a new random layout, replacing any nodes from an earlier load.
		InitializeNodes();
		UpdateAnimationState();
	}

	private void OnUnloaded(object sender, RoutedEventArgs e) {
		_animationTimer.Stop();
		_lastFrameTimestamp = 0L;
		if (_systemParametersSubscribed) {
			SystemParameters.StaticPropertyChanged -= OnSystemParametersChanged;
			_systemParametersSubscribed = false;
		}
	}

	private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => UpdateAnimationState();

	private void OnSystemParametersChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
		if (e.PropertyName is nameof(SystemParameters.ClientAreaAnimation) or nameof(SystemParameters.HighContrast)) {
			UpdateAnimationState();
			InvalidateVisual();
		}
	}

	private static void OnIsAnimationSuspendedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		=> ((NeuralMeshBackground)dependencyObject).UpdateAnimationState();

	private void UpdateAnimationState() {
		bool shouldAnimate = IsLoaded
			&& IsVisible
			&& !IsAnimationSuspended
			&& SystemParameters.ClientAreaAnimation
			&& !SystemParameters.HighContrast;
		if (shouldAnimate) {
			_animationTimer.Interval = IsActive ? ActiveFrameInterval : IdleFrameInterval;
			_lastFrameTimestamp = 0L;
			_animationTimer.Start();
			return;
		}

		_animationTimer.Stop();
		_lastFrameTimestamp = 0L;
	}

	private void OnAnimationTick(object? sender, EventArgs e) {
		long timestamp = Stopwatch.GetTimestamp();
		// The first tick after a start or reset records the time only, so a delta is never
		// measured from an old timestamp.
		if (_lastFrameTimestamp == 0L) {
			_lastFrameTimestamp = timestamp;
			return;
		}

		// The step is capped at 0.1 s, so after a 0.5 s stall the nodes move as if only 0.1 s had
		// passed.
		double deltaSeconds = Math.Min(Stopwatch.GetElapsedTime(_lastFrameTimestamp, timestamp).TotalSeconds, 0.100);
		_lastFrameTimestamp = timestamp;
		_elapsedSeconds += deltaSeconds;
		AdvanceNodes(deltaSeconds);
		InvalidateVisual();
	}

	/// <summary>
	/// For example, 1200x800 gives 960,000 / 13,500 ≈ 71 nodes, and 1920x1080 gives about 154
	/// nodes, which is clamped to 96.
	/// </summary>
	private static int ResolveNodeCount(Size size)
		=> Math.Clamp(
			(int)Math.Round(size.Width * size.Height / AreaPerNode),
			MinimumNodeCount,
			MaximumNodeCount);

	private void InitializeNodes() {
		if (RenderSize.Width <= 0.0 || RenderSize.Height <= 0.0) {
			return;
		}

		int nodeCount = ResolveNodeCount(RenderSize);
		_nodes = new MeshNode[nodeCount];
		for (int index = 0; index < nodeCount; index++) {
			_nodes[index] = CreateNode();
		}

		_nodesInitialized = true;
	}

	/// <summary>
	/// Array.Resize keeps the leading nodes. Shrinking drops nodes from the end, and growing fills
	/// the new slots with random nodes.
	/// </summary>
	private void AdjustNodeBudget() {
		int nodeCount = ResolveNodeCount(RenderSize);
		if (nodeCount == _nodes.Length) {
			return;
		}

		int previousCount = _nodes.Length;
		Array.Resize(ref _nodes, nodeCount);
		for (int index = previousCount; index < nodeCount; index++) {
			_nodes[index] = CreateNode();
		}
	}

	/// <summary>
	/// Depends on OnRenderSizeChanged having checked that both previous dimensions are positive.
	/// </summary>
	private void ScaleNodes(Size previousSize) {
		double horizontalScale = RenderSize.Width / previousSize.Width;
		double verticalScale = RenderSize.Height / previousSize.Height;
		for (int index = 0; index < _nodes.Length; index++) {
			MeshNode node = _nodes[index];
			node.X *= horizontalScale;
			node.Y *= verticalScale;
			_nodes[index] = node;
		}
	}

	private MeshNode CreateNode() {
		// Keeps new nodes 8 units from the edges; for very small sizes the span falls back to 1.
		double maximumX = Math.Max(1.0, RenderSize.Width - 16.0);
		double maximumY = Math.Max(1.0, RenderSize.Height - 16.0);
		double angle = _random.NextDouble() * Math.PI * 2.0;
		double speed = 3.5 + _random.NextDouble() * 5.5;
		// Speed ranges from 3.5 to 9 units per second, and depth ranges from 0.65 to 1.2.
		return new MeshNode {
			X = 8.0 + _random.NextDouble() * maximumX,
			Y = 8.0 + _random.NextDouble() * maximumY,
			VelocityX = Math.Cos(angle) * speed,
			VelocityY = Math.Sin(angle) * speed,
			Depth = 0.65 + _random.NextDouble() * 0.55,
			Phase = _random.NextDouble() * Math.PI * 2.0
		};
	}

	private void AdvanceNodes(double deltaSeconds) {
		// Idle nodes move at 42% of their speed.
		double momentum = IsActive ? 1.0 : 0.42;
		double maximumX = Math.Max(0.0, RenderSize.Width);
		double maximumY = Math.Max(0.0, RenderSize.Height);
		for (int index = 0; index < _nodes.Length; index++) {
			MeshNode node = _nodes[index];
			node.X += node.VelocityX * node.Depth * momentum * deltaSeconds;
			node.Y += node.VelocityY * node.Depth * momentum * deltaSeconds;
			// The bounce limits are the full bounds, not the 8-unit spawn margin. The position is
			// clamped before the velocity is reversed, so a node cannot stay outside the bounds
			// and keep flipping direction.
			if (node.X <= 0.0 || node.X >= maximumX) {
				node.X = Math.Clamp(node.X, 0.0, maximumX);
				node.VelocityX = -node.VelocityX;
			}

			if (node.Y <= 0.0 || node.Y >= maximumY) {
				node.Y = Math.Clamp(node.Y, 0.0, maximumY);
				node.VelocityY = -node.VelocityY;
			}

			_nodes[index] = node;
		}
	}

	private void DrawLinks(DrawingContext drawingContext) {
		if (_nodes.Length == 0) {
			return;
		}

		Pen[] pens = IsActive ? ActiveLinkPens : IdleLinkPens;
		double fieldArea = RenderSize.Width * RenderSize.Height;
		// For example, 1200x800 with 71 nodes gives √(960,000 / 71) ≈ 116.3; multiplied by 1.45
		// that is ≈ 168.6, which lies inside the 88–176 clamp.
		double neighbourRadius = Math.Clamp(
			Math.Sqrt(fieldArea / _nodes.Length) * LinkSpacingFactor,
			88.0,
			176.0);
		double maximumDistanceSquared = neighbourRadius * neighbourRadius;
		// Each unordered pair is tested once, so 96 nodes give 4,560 distance checks per frame.
		for (int left = 0; left < _nodes.Length - 1; left++) {
			MeshNode leftNode = _nodes[left];
			for (int right = left + 1; right < _nodes.Length; right++) {
				MeshNode rightNode = _nodes[right];
				double deltaX = leftNode.X - rightNode.X;
				double deltaY = leftNode.Y - rightNode.Y;
				double distanceSquared = deltaX * deltaX + deltaY * deltaY;
				if (distanceSquared >= maximumDistanceSquared) {
					continue;
				}

				double distance = Math.Sqrt(distanceSquared);
				// Proximity is 1 at zero distance and 0 at the radius. The clamp is needed because
				// depth can reach 1.2; for example, proximity 0.5 and depth 0.8 give round(2.4) =
				// pen 2.
				double proximity = 1.0 - distance / neighbourRadius;
				double depth = Math.Min(leftNode.Depth, rightNode.Depth);
				int colour = Math.Clamp((int)Math.Round(proximity * depth * (PaletteSteps - 1)), 0, PaletteSteps - 1);
				drawingContext.DrawLine(
					pens[colour],
					new Point(leftNode.X, leftNode.Y),
					new Point(rightNode.X, rightNode.Y));
			}
		}
	}

	private void DrawNodes(DrawingContext drawingContext) {
		Brush[] nodeBrushes = IsActive ? ActiveNodeBrushes : IdleNodeBrushes;
		Brush[] glowBrushes = IsActive ? ActiveGlowBrushes : IdleGlowBrushes;
		double pulseSpeed = IsActive ? 2.2 : 0.85;
		foreach (MeshNode node in _nodes) {
			// The pulse runs from 0 to 1 and sets both the colour index and the radius. The core
			// radius ranges from depth×1.05 to depth×1.6, and the glow is 3.2 times that size.
			double pulse = 0.5 + 0.5 * Math.Sin(_elapsedSeconds * pulseSpeed + node.Phase);
			int colour = Math.Clamp((int)Math.Round(pulse * (PaletteSteps - 1)), 0, PaletteSteps - 1);
			double radius = node.Depth * (1.05 + pulse * 0.55);
			var centre = new Point(node.X, node.Y);
			drawingContext.DrawEllipse(glowBrushes[colour], null, centre, radius * 3.2, radius * 3.2);
			drawingContext.DrawEllipse(nodeBrushes[colour], null, centre, radius, radius);
		}
	}

	private static Pen[] CreatePens(Color color, double maximumOpacity) {
		var pens = new Pen[PaletteSteps];
		for (int index = 0; index < PaletteSteps; index++) {
			// Progress runs from 1/7 to 1, so even the faintest pen keeps some opacity. Pen widths
			// run from 0.6 to 0.9.
			double progress = (index + 1.0) / PaletteSteps;
			var brush = new SolidColorBrush(color) {
				Opacity = maximumOpacity * progress
			};
			brush.Freeze();
			var pen = new Pen(brush, 0.55 + progress * 0.35);
			pen.Freeze();
			pens[index] = pen;
		}

		return pens;
	}

	private static Brush[] CreateBrushes(Color color, double maximumOpacity) {
		var brushes = new Brush[PaletteSteps];
		for (int index = 0; index < PaletteSteps; index++) {
			double progress = (index + 1.0) / PaletteSteps;
			var brush = new SolidColorBrush(color) {
				Opacity = maximumOpacity * (0.35 + progress * 0.65)
			};
			brush.Freeze();
			brushes[index] = brush;
		}

		return brushes;
	}

	/// <summary>
	/// The colour fades from the centre to transparent at the edge. The radii are relative to the
	/// element's bounds, and the larger vertical radius gives an upright oval.
	/// </summary>
	private static Brush CreateFieldBrush(Color centerColor) {
		var brush = new RadialGradientBrush {
			Center = new Point(0.5, 0.5),
			GradientOrigin = new Point(0.5, 0.5),
			RadiusX = 0.58,
			RadiusY = 0.82
		};
		brush.GradientStops.Add(new GradientStop(centerColor, 0.0));
		brush.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
		brush.Freeze();
		return brush;
	}

	/// <summary>
	/// MeshNode is a value type, so the loops copy each element, change the copy and write it back
	/// into the array; without the write-back the changes would be lost.
	/// </summary>
	private struct MeshNode {
		public double X;
		public double Y;
		public double VelocityX;
		public double VelocityY;
		public double Depth;
		public double Phase;
	}
}
