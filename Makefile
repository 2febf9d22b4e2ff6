# Builds the library, the stand-in of the Symbian host, the tests and the example.
# Programs run with the stand-in on the library path and a large first GC generation
# (see README: the library keeps pointers to managed buffers during host requests).
RUN = LD_LIBRARY_PATH=$(CURDIR)/stubs/symbian DOTNET_GCgen0size=0x20000000

.PHONY: build stubs test example

build:
	dotnet build Program.csproj

stubs:
	$(MAKE) -C stubs/symbian

test: stubs
	$(RUN) dotnet test tests/Program.Tests.csproj

example: stubs
	$(RUN) dotnet run --project example/Example.csproj -- $(ARGS)
