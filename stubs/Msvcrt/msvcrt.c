/* STAND-IN: Linux has no msvcrt.dll, from which 003_Welvidex's Module1 imports atan, tan and fabs.
 * This empty library is built as "msvcrt.dll" and linked against the C maths library (libm), so
 * the runtime finds those symbols through its dependency and the DllImport lines stay unchanged. */
typedef int msvcrt_stand_in;
