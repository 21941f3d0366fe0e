#version 300 es
uniform mat4 uv_projectionView;
uniform mat4 uv_transform;
layout(location = 0) in vec3 position;
layout(location = 1) in float sensor;
out float value;
void main()
{
	value = sensor;
	gl_Position = uv_projectionView * uv_transform * vec4(position, 1.0);
}
