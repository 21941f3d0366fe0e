#version 300 es
uniform mat4 projectionView;
out vec2 gridPosition;
void main()
{
	vec2 corner = vec2(float(gl_VertexID % 2), float(gl_VertexID / 2 % 2)) * 2.0 - 1.0;
	gridPosition = corner;
	gl_Position = vec4(corner, 0.0, 1.0);
}
