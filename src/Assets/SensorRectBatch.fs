#version 300 es
precision mediump float;
in float value;
out vec4 fragColor;
void main()
{
	fragColor = vec4(value, value, value, 1.0);
}
