/* Stand-in for the native MeshSplitLib library: meshSplitWrapper writes the output file
   (a short header with the bounds and cell sizes, then the input file's bytes) and returns
   success, no more. It does not split the mesh. */
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

/* min and max hold 3 floats each. Returns 1 on success, 0 if a file cannot be read or written. */
EXPORT int meshSplitWrapper(const float *min, const float *max, float cellLengthX, float cellLengthY,
                            const char *inputFilePath, const char *outputFilePath)
{
    if (!min || !max || !inputFilePath || !outputFilePath) return 0;
    FILE *in = fopen(inputFilePath, "rb");
    if (!in) return 0;
    FILE *out = fopen(outputFilePath, "wb");
    if (!out) { fclose(in); return 0; }
    float head[8] = { min[0], min[1], min[2], max[0], max[1], max[2], cellLengthX, cellLengthY };
    int ok = fwrite("LCI0", 1, 4, out) == 4 && fwrite(head, sizeof head, 1, out) == 1;
    char buf[65536];
    size_t n;
    while (ok && (n = fread(buf, 1, sizeof buf, in)) > 0) ok = fwrite(buf, 1, n, out) == n;
    ok = ok && !ferror(in);
    fclose(in);
    if (fclose(out) != 0) ok = 0;
    if (!ok) remove(outputFilePath);
    return ok;
}
