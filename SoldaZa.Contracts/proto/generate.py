#!/usr/bin/env python3
"""Writes the generated parts of SoldaZa.Contracts with protoc.

The first commit holds generated message classes of soldaza/v1/process_optimizer.proto, each pointing at
its index in ProcessOptimizerReflection's descriptor, but neither the .proto file nor the descriptor. This
script rebuilds that file: the classes the first commit holds are read back from their C# (fields, and
enums with their wire names), the messages it lacked come from soldaza_v1.proto beside this script, and
each message is put at the index its class names; the new messages fill the free indices in their order.
An index that no message of this repository holds gets an empty placeholder message without a class.
Outputs:
  src/V1/Messages.Generated.cs                     the new message classes
  src/V1/ProcessOptimizerReflection.Generated.cs   the descriptor of the whole file
  src/Licensing/V2/OnlineAuthority.Generated.cs    the licensing V2 classes of OnlineAuthorityReflection's descriptor
Usage: python3 proto/generate.py PATH_TO_PROTOC
"""
import base64, os, re, subprocess, sys, tempfile

here = os.path.dirname(os.path.abspath(__file__))
src = os.path.join(here, "..", "src")
protoc = sys.argv[1]
SCALARS = {"uint": "uint32", "int": "int32", "long": "int64", "ulong": "uint64", "bool": "bool", "string": "string",
           "double": "double", "float": "float", "ByteString": "bytes"}


def read(path):
    with open(path, encoding="utf-8-sig") as f:
        return f.read()


def snake(name):
    return re.sub(r"(?<=[a-z0-9])(?=[A-Z])", "_", name).lower()


def clr(type_name):
    for prefix in ("global::", "SoldaZa.Contracts.V1.", "Google.Protobuf.Collections.", "Google.Protobuf.", "pbc::", "pb::"):
        type_name = type_name.replace(prefix, "")
    return type_name.strip().rstrip("?")


def existing_v1():
    """The messages (index -> (name, proto text)) and enums (name -> [(wire name, number, member)]) of the first commit."""
    messages, enums = {}, {}
    for file_name in sorted(os.listdir(os.path.join(src, "V1"))):
        if file_name.endswith(".Generated.cs"):
            continue
        text = read(os.path.join(src, "V1", file_name))
        for enum, body in re.findall(r"public enum (\w+)\s*\{(.*?)\}", text, re.S):
            values = re.findall(r'OriginalName\("(\w+)"\)\]\s*(\w+)\s*=\s*(-?\d+)', body)
            if values:
                enums[enum] = [(wire, int(number), member) for wire, member, number in values]
        classes = list(re.finditer(r"class (\w+)\s*:[^{]*?IMessage<", text))
        for i, match in enumerate(classes):
            body = text[match.end(): classes[i + 1].start() if i + 1 < len(classes) else len(text)]
            index = int(re.search(r"MessageTypes\[(\d+)\]", body).group(1))
            fields, oneof = [], []
            for name, number in re.findall(r"public const int (\w+)FieldNumber = (\d+);", body):
                declared = clr(re.search(r"public ([\w.:<>, ?]+?) " + name + r"\s*(?:\{|=>)", body).group(1))
                repeated = re.match(r"RepeatedField<(.+)>", declared)
                field_type = clr(repeated.group(1)) if repeated else declared
                field_type = SCALARS.get(field_type, field_type)
                wire = re.search(r"Write(SInt32|SInt64|Fixed32|Fixed64|SFixed32|SFixed64)\(" + name + r"\)", body)
                if wire:
                    field_type = wire.group(1).lower()
                label = "repeated " if repeated else "optional " if re.search(r"public bool Has" + name + r"\b", body) else ""
                line = f"{label}{field_type} {snake(name)} = {number};"
                (oneof if re.search(r"resultCase_ == ResultOneofCase\." + name + r"\b", body) else fields).append(line)
            lines = [f"message {match.group(1)} {{"] + ["  " + f for f in fields]
            if oneof:
                lines += ["  oneof result {"] + ["    " + f for f in oneof] + ["  }"]
            messages[index] = (match.group(1), "\n".join(lines + ["}"]))
    return messages, enums


def blocks(proto):
    """The top-level message and enum definitions of a .proto text, in order: (kind, name, text)."""
    found, depth, start = [], 0, None
    for match in re.finditer(r"^(message|enum) (\w+) \{|\{|\}", proto, re.M):
        if match.group(1) and depth == 0:
            start, kind, name = match.start(), match.group(1), match.group(2)
            depth = 1
        elif match.group(0).endswith("{"):
            depth += 1
        else:
            depth -= 1
            if depth == 0 and start is not None:
                found.append((kind, name, proto[start:match.end()]))
                start = None
    return found


def protoc_enum_member(enum, value):
    """The C# member name protoc gives an enum value (prefix of the enum's name dropped, PascalCase)."""
    prefix, i, j = enum.lower(), 0, 0
    while i < len(prefix) and j < len(value):
        if value[j] != "_":
            if value[j].lower() != prefix[i]:
                break
            i += 1
        j += 1
    stripped = value
    if i == len(prefix):
        while j < len(value) and value[j] == "_":
            j += 1
        if j < len(value):
            stripped = value[j:]
    result, previous = "", "_"
    for c in stripped:
        if c.isalnum():
            if not previous.isalnum() or previous.isdigit():
                result += c.upper()
            elif previous.islower():
                result += c
            else:
                result += c.lower()
        previous = c
    return "_" + result if result[0].isdigit() else result


def classes(generated, keep):
    found = re.findall(r"(  \[global::System\.Diagnostics\.DebuggerDisplayAttribute.*?\n  public sealed partial class (\w+) .*?\n  }\n)", generated, re.S)
    return "".join(block for block, name in found if name in keep)


def fast_path_only(text):
    """Keeps the buffer-based code path, as the first commit's message classes do."""
    out, skipping = [], False
    for line in text.split("\n"):
        stripped = line.strip()
        if stripped == "#if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE":
            continue
        if stripped == "#else":
            skipping = True
            continue
        if stripped == "#endif":
            skipping = False
            continue
        if not skipping:
            out.append(line)
    return "\n".join(out)


def write(path, namespace, body):
    header = ("// <auto-generated>\n//     Generated by the protocol buffer compiler through proto/generate.py. DO NOT EDIT!\n// </auto-generated>\n"
              "#pragma warning disable 1591, 0612, 3021, 8981\n#region Designer generated code\n\n"
              "using pb = global::Google.Protobuf;\nusing pbc = global::Google.Protobuf.Collections;\n"
              "using pbr = global::Google.Protobuf.Reflection;\nusing scg = global::System.Collections.Generic;\n"
              f"namespace {namespace} {{\n\n")
    with open(path, "w", encoding="utf-8", newline="\n") as f:
        f.write(header + fast_path_only(body) + "}\n\n#endregion Designer generated code\n")


def run_protoc(args):
    subprocess.run([protoc] + args, check=True)


with tempfile.TemporaryDirectory() as tmp:
    # V1: one file, every message at the index its class names.
    messages, enums = existing_v1()
    new = blocks(read(os.path.join(here, "soldaza_v1.proto")))
    new_messages = [(name, text) for kind, name, text in new if kind == "message"]
    order = dict(messages)
    free = (i for i in range(10 ** 6) if i not in order)
    for name, text in new_messages:
        order[next(free)] = (name, text)
    placeholders = set()
    for i in range(max(order)):
        if i not in order:
            order[i] = (f"Unassigned{i}", f"message Unassigned{i} {{}}")
            placeholders.add(f"Unassigned{i}")
    lines = ['syntax = "proto3";', "package soldaza.v1;", 'option csharp_namespace = "SoldaZa.Contracts.V1";', ""]
    for enum, values in sorted(enums.items()):
        lines.append(f"enum {enum} {{ " + " ".join(f"{wire} = {number};" for wire, number, _ in values) + " }")
    lines += [text for kind, name, text in new if kind == "enum"]
    lines += [order[i][1] for i in sorted(order)]
    os.makedirs(os.path.join(tmp, "soldaza", "v1"))
    with open(os.path.join(tmp, "soldaza", "v1", "process_optimizer.proto"), "w") as f:
        f.write("\n".join(lines) + "\n")
    run_protoc([f"--proto_path={tmp}", f"--csharp_out={tmp}", "soldaza/v1/process_optimizer.proto"])
    generated = read(os.path.join(tmp, "ProcessOptimizer.cs"))
    # protoc names enum members from their wire names; the first commit's enums name some differently.
    for enum, values in enums.items():
        members = {protoc_enum_member(enum, wire): member for wire, _, member in values}
        generated = re.sub(rf"(global::SoldaZa\.Contracts\.V1\.{enum}\.)(\w+)\b",
                           lambda m: m.group(1) + members.get(m.group(2), m.group(2)), generated)
    write(os.path.join(src, "V1", "Messages.Generated.cs"), "SoldaZa.Contracts.V1",
          classes(generated, {name for name, _ in new_messages}))
    constructor = re.search(r"\n(    static ProcessOptimizerReflection\(\) \{.*?\n    \}\n)", generated, re.S).group(1)
    for name in placeholders:
        constructor = re.sub(rf"new pbr::GeneratedClrTypeInfo\(typeof\(global::SoldaZa\.Contracts\.V1\.{name}\).*?null, null, null\)", "null", constructor)
    write(os.path.join(src, "V1", "ProcessOptimizerReflection.Generated.cs"), "SoldaZa.Contracts.V1",
          "  public static partial class ProcessOptimizerReflection {\n" + constructor + "  }\n")

    # Licensing V2: every message of the embedded descriptor, under the namespace the files use.
    reflection = read(os.path.join(src, "Licensing", "V2", "OnlineAuthorityReflection.cs"))
    blob = base64.b64decode("".join(re.findall(r'"([^"]*)"', re.search(r"string\.Concat\((.*?)\)\);", reflection, re.S).group(1))))
    length, n = b"", len(blob)
    while True:
        length += bytes([(n & 0x7F) | (0x80 if n >> 7 else 0)])
        n >>= 7
        if not n:
            break
    with open(os.path.join(tmp, "set.bin"), "wb") as f:
        f.write(b"\x0a" + length + blob)
    run_protoc([f"--descriptor_set_in={os.path.join(tmp, 'set.bin')}", f"--csharp_out={tmp}", "online_authority.proto"])
    v2 = re.sub(r"global::\w+\.Contracts\.Licensing\.V2\.", "global::SoldaZa.Contracts.Licensing.V2.", read(os.path.join(tmp, "OnlineAuthority.cs")))
    write(os.path.join(src, "Licensing", "V2", "OnlineAuthority.Generated.cs"), "SoldaZa.Contracts.Licensing.V2",
          classes(v2, set(re.findall(r"public sealed partial class (\w+) ", v2))))
