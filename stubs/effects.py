#!/usr/bin/env python3
"""Stand-in for the shader compiler (MGFXC), which cannot run here.

Writes each effect Game1 loads as <dir>/<name>.xnb in MonoGame 3.8.3's effect format (an XNB
around an MGFX v10 OpenGL blob). Every effect has the parameters the game sets, with their types
and element counts, and one technique with one pass whose GLSL draws something plain: mostly the
sprite as given. Usage: python3 stubs/effects.py <output dir>
"""
import os, struct, sys, zlib

# Sprite pixel shaders run after SpriteBatch's own vertex shader, which outputs these varyings;
# SpriteBatch puts the drawn texture in slot 0, which an unset sampler uniform reads by default.
HEAD = "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n"
SPRITE = "void main() { gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor; }"
# The colour is premultiplied, so inverting within its alpha is 1 - rgb where it is opaque.
INVERSE = "void main() { vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor; gl_FragColor = vec4(c.a - c.rgb, c.a); }"
WHITE = "void main() { gl_FragColor = vec4(1.0); }"
CLEAR = "void main() { gl_FragColor = vec4(0.0); }"
# BackgroundTexture is in slot 1 and CollisionTexture in slot 2 (the order of the parameters).
COMBINE = ("uniform sampler2D ps_s1;\nuniform sampler2D ps_s2;\n"
           "void main() { vec2 uv = vTexCoord0.xy; gl_FragColor = texture2D(ps_s2, uv).r > 0.0 ? texture2D(ps_s1, uv) : vec4(0.0); }")
# A vertex shader for vertices already in clip space; the last three lines are the fix-up that
# MonoGame applies to every OpenGL vertex shader through posFixup.
COLOUR_VS = """uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vFrontColor;
void main() {
    gl_Position = vs_v0;
    vFrontColor = vs_v1;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}"""
COLOUR_PS = "varying vec4 vFrontColor;\nvoid main() { gl_FragColor = vFrontColor; }"

# Parameter kinds: (class, type, rows, columns, element count); class 0 scalar, 1 vector,
# 3 object; type 3 float, 7 Texture2D.
FLOAT, FLOAT2, FLOAT4, TEX = (0, 3, 1, 1, 0), (1, 3, 1, 2, 0), (1, 3, 1, 4, 0), (3, 7, 0, 0, 0)
def array(kind, n): return kind[:4] + (n,)
OFFSETS = ("sampleOffsets", array(FLOAT2, 8))
TEXTURES3 = [("heightmap", TEX), ("oldheightmap", TEX), ("obstaclemap", TEX)]

# name: (parameters, pixel shader, vertex shader or None for SpriteBatch's)
EFFECTS = {
    "SimpleColour": ([], COLOUR_PS, COLOUR_VS),
    "distortion": ([OFFSETS, ("heightmap", TEX)], SPRITE, None),
    "outline": ([("scale_offset", array(FLOAT, 2))], SPRITE, None),
    "NoiseGenerator": ([("seed", FLOAT)], WHITE, None),
    "Smoothing": ([OFFSETS, ("NoiseTexture", TEX)], SPRITE, None),
    "summing": ([("scales", array(FLOAT2, 5)), ("offsets", array(FLOAT2, 5)),
                 ("amplitudes", array(FLOAT, 5)), ("NoiseTexture", TEX)], SPRITE, None),
    "coloring": ([("period", FLOAT2), ("noisePower", FLOAT), ("sinspeed", FLOAT), ("amount", FLOAT4),
                  ("multiplier", FLOAT4), ("NoiseTexture", TEX)], SPRITE, None),
    "combine": ([("BackgroundTexture", TEX), ("CollisionTexture", TEX)], COMBINE, None),
    "diffraction_simulation": ([OFFSETS] + TEXTURES3, SPRITE, None),
    "diffraction_render": (TEXTURES3, CLEAR, None),
    "inverse": ([], INVERSE, None),
    "bloom": ([], SPRITE, None),
    "noir": ([], SPRITE, None),
}
for life in ("conway", "wireworld", "replicator"):
    EFFECTS[life + "_simulation"] = ([OFFSETS], SPRITE, None)
    EFFECTS[life + "_render"] = ([], SPRITE, None)


def string(s):
    # .NET BinaryWriter string: 7-bit encoded length (every name here is under 128 bytes).
    b = s.encode()
    return bytes([len(b)]) + b


def parameter(name, kind):
    cls, typ, rows, cols, n = kind
    out = bytes([cls, typ]) + string(name) + string("") + struct.pack("<i", 0) + bytes([rows, cols])
    if n:
        # An array is its elements, unnamed, each with its own value.
        return out + struct.pack("<i", n) + b"".join(parameter("", kind[:4] + (0,)) for _ in range(n)) + struct.pack("<i", 0)
    out += struct.pack("<ii", 0, 0)
    return out + (struct.pack("<%df" % (rows * cols), *[0.0] * (rows * cols)) if typ == 3 else b"")


def shader(vertex, glsl, samplers=(), attributes=()):
    out = struct.pack("<?i", vertex, len(glsl)) + glsl.encode() + bytes([len(samplers)])
    for slot, index in samplers:
        # 2D sampler, texture and sampler slot, no sampler state, GLSL name, texture parameter.
        out += bytes([0, slot, slot, 0]) + string("ps_s%d" % slot) + bytes([index])
    out += bytes([0, len(attributes)])
    for name, usage, location in attributes:
        out += string(name) + bytes([usage, 0]) + struct.pack("<h", location)
    return out


def mgfx(name, params, pixel, vertex):
    # Texture parameters take slots 1, 2, ... in order; slot 0 is the sprite.
    textures = [i for i, (_, kind) in enumerate(params) if kind == TEX]
    shaders = [shader(False, ("" if vertex else HEAD) + pixel, [(s + 1, i) for s, i in enumerate(textures)])]
    if vertex:
        shaders.append(shader(True, vertex, attributes=[("vs_v0", 0, 0), ("vs_v1", 1, 1)]))
    out = b"MGFX" + bytes([10, 0]) + struct.pack("<Ii", zlib.crc32(name.encode()), 0)
    out += struct.pack("<i", len(shaders)) + b"".join(shaders)
    out += struct.pack("<i", len(params)) + b"".join(parameter(n, k) for n, k in params)
    out += struct.pack("<i", 1) + string("Technique1") + struct.pack("<ii", 0, 1)
    out += string("Pass1") + struct.pack("<iii", 0, 1 if vertex else -1, 0) + bytes(3)
    return out + b"MGFX"


def xnb(blob):
    body = (bytes([1]) + string("Microsoft.Xna.Framework.Content.EffectReader") + struct.pack("<i", 0)
            + bytes([0, 1]) + struct.pack("<i", len(blob)) + blob)
    return b"XNBd" + bytes([5, 0]) + struct.pack("<i", 10 + len(body)) + body


out_dir = sys.argv[1]
os.makedirs(out_dir, exist_ok=True)
for effect_name, (params, pixel, vertex) in EFFECTS.items():
    with open(os.path.join(out_dir, effect_name + ".xnb"), "wb") as f:
        f.write(xnb(mgfx(effect_name, params, pixel, vertex)))
