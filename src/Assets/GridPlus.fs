#version 300 es
precision mediump float;
uniform vec4 cameraPos;
in vec2 gridPosition;
out vec4 fragColor;
void main()
{
	fragColor = vec4(0.35, 0.35, 0.35, 1.0);
}
