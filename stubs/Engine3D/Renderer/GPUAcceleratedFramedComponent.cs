// Stand-in for the maker's 3D engine (Solribex.Apresentacao.Engine3D.Renderer): an Avalonia control
// that runs a frame loop like Avalonia's OpenGlControlBase, without GL: it fills its bounds with the
// clear colour and turns size, drag and wheel input into the engine's calls.
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Silk.NET.OpenGLES;
using Solribex.Apresentacao.Engine3D.Util;

namespace Solribex.Apresentacao.Engine3D.Renderer;

public abstract class GPUAcceleratedFramedComponent : Control, INotifyPropertyChanged
{
	private bool initialized;
	private bool frameRequested;
	private TimeSpan? lastFrameTime;
	private Point? lastPointer;
	private PropertyChangedEventHandler? propertyChanged;

	// Re-implemented because AvaloniaObject's own PropertyChanged cannot be raised from a subclass.
	event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
	{
		add => propertyChanged += value;
		remove => propertyChanged -= value;
	}

	public override void Render(DrawingContext context)
	{
		if (!initialized)
		{
			if (Bounds.Width <= 0 || Bounds.Height <= 0)
				return;

			GPUContext.GL = new GL();
			initialized = true;
			OnInit();
		}

		OnRender();
		context.FillRectangle(new ImmutableSolidColorBrush(RendererCommand.ClearColor), new Rect(Bounds.Size));
		RequestFrame();
	}

	protected abstract void OnInit();

	protected abstract void OnRender();

	protected abstract void OnDeinit();

	protected virtual void OnResize(float width, float height)
	{
	}

	protected virtual void OnDrag(Vector2 delta)
	{
	}

	protected virtual void OnScroll(Vector2 delta)
	{
	}

	protected virtual void OnLost()
	{
	}

	// Posted, since invalidating during the render pass throws.
	protected void InvalidateDraw()
	{
		Dispatcher.UIThread.Post(InvalidateVisual);
	}

	protected void CheckError()
	{
	}

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		ScreenMetrics.PixelDensity = (float)(TopLevel.GetTopLevel(this)?.RenderScaling ?? 1);
	}

	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);

		if (initialized)
		{
			initialized = false;
			OnDeinit();
		}
	}

	protected override void OnSizeChanged(SizeChangedEventArgs e)
	{
		base.OnSizeChanged(e);

		if (initialized)
			OnResize((float)e.NewSize.Width, (float)e.NewSize.Height);
	}

	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		lastPointer = e.GetPosition(this);
	}

	protected override void OnPointerMoved(PointerEventArgs e)
	{
		base.OnPointerMoved(e);
		var position = e.GetPosition(this);
		var properties = e.GetCurrentPoint(this).Properties;
		var pressed = properties.IsLeftButtonPressed || properties.IsRightButtonPressed || properties.IsMiddleButtonPressed;

		if (initialized && pressed && lastPointer is { } last)
			OnDrag(new Vector2((float)(position.X - last.X), (float)(position.Y - last.Y)));

		lastPointer = position;
	}

	protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
	{
		base.OnPointerWheelChanged(e);

		if (initialized)
			OnScroll(new Vector2((float)e.Delta.X, (float)e.Delta.Y));
	}

	private void RequestFrame()
	{
		if (frameRequested || TopLevel.GetTopLevel(this) is not { } topLevel)
			return;

		frameRequested = true;
		topLevel.RequestAnimationFrame(OnAnimationFrame);
	}

	private void OnAnimationFrame(TimeSpan time)
	{
		frameRequested = false;

		if (lastFrameTime is { } last)
			Time.DeltaTime = (float)(time - last).TotalSeconds;

		lastFrameTime = time;
		InvalidateVisual();
	}
}
